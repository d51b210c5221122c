/*
 * Stand-in of the native ECMFramework crowd-simulation library (not rebuilt): the exports that
 * ECMDLLWrapper imports, with a plain crowd. The load functions succeed when their file can be
 * read; compute and save write the ECM file; characters get ids, walk straight to their goal at
 * a fixed speed and are reported each step as CharacterStepData; remove and cleanup free them.
 * Built by the build to libECMFramework.so beside the program and the tests.
 */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define WALK_SPEED 1.4

/* Must match ECMDLLWrapper.CharacterStepData (sequential layout). */
typedef struct {
    int id;
    double x;
    double y;
    int layer;
    double dirx;
    double diry;
} CharacterStepData;

typedef struct {
    int id;
    double x, y;
    int layer;
    double dirx, diry;
    int hasGoal;
    double goalx, goaly, radius;
} Character;

static Character *characters;
static int count, capacity, nextId = 1;
static CharacterStepData *stepData;
static int environmentLoaded, ecmReady, running;
static char environmentFile[1024];
static float timeStep = 0.1f;

static int readable(const char *filename)
{
    FILE *f = filename ? fopen(filename, "rb") : NULL;
    if (!f) return 0;
    fclose(f);
    return 1;
}

static Character *find(int id)
{
    for (int i = 0; i < count; i++)
        if (characters[i].id == id) return &characters[i];
    return NULL;
}

/* A new environment starts an empty crowd that waits for its ECM and the start. */
int ECM_LoadEnvironment(const char *filename)
{
    if (!readable(filename)) return 0;
    snprintf(environmentFile, sizeof environmentFile, "%s", filename);
    environmentLoaded = 1;
    ecmReady = running = count = 0;
    nextId = 1;
    return 1;
}

int ECM_LoadECM(const char *filename)
{
    ecmReady = environmentLoaded && readable(filename);
    return ecmReady;
}

int ECM_ComputeECM(void)
{
    ecmReady = environmentLoaded;
    return ecmReady;
}

int ECM_SaveECM(const char *filename)
{
    if (!ecmReady) return 0;
    FILE *f = fopen(filename, "w");
    if (!f) return 0;
    fprintf(f, "ECM of %s\n", environmentFile);
    fclose(f);
    return 1;
}

int ECM_LoadCharacterSettings(const char *filename)
{
    return readable(filename);
}

int ECM_StartSimulation(float step, int seed)
{
    (void)seed;
    if (step <= 0) return 0;
    timeStep = step;
    running = 1;
    return 1;
}

int ECM_AddCharacter(float x, float y, int layer, const char *settingsName, int id)
{
    (void)settingsName;
    if (id < 0) id = nextId++;
    else if (find(id)) return -1;
    if (id >= nextId) nextId = id + 1;
    if (count == capacity) {
        capacity = capacity ? capacity * 2 : 16;
        characters = realloc(characters, capacity * sizeof *characters);
    }
    Character c = { id, x, y, layer, 1, 0, 0, 0, 0, 0 };
    characters[count++] = c;
    return id;
}

int ECM_SetCharacterGoal(int characterID, float x, float y, int layer, float radius)
{
    (void)layer;
    Character *c = find(characterID);
    if (!c) return 0;
    c->hasGoal = 1;
    c->goalx = x;
    c->goaly = y;
    c->radius = radius;
    return 1;
}

int ECM_RemoveCharacter(int characterID)
{
    for (int i = 0; i < count; i++)
        if (characters[i].id == characterID) {
            characters[i] = characters[--count];
            return 1;
        }
    return 0;
}

/* Moves every character one step toward its goal; *charactersPtr receives the array. */
int ECM_DoSimulationStep(CharacterStepData **charactersPtr)
{
    free(stepData);
    stepData = malloc((count ? count : 1) * sizeof *stepData);
    for (int i = 0; i < count; i++) {
        Character *c = &characters[i];
        if (running && c->hasGoal) {
            double dx = c->goalx - c->x, dy = c->goaly - c->y;
            double d = sqrt(dx * dx + dy * dy);
            if (d > 1e-9) {
                double move = fmin(WALK_SPEED * timeStep, d);
                c->dirx = dx / d;
                c->diry = dy / d;
                c->x += c->dirx * move;
                c->y += c->diry * move;
            }
        }
        CharacterStepData s = { c->id, c->x, c->y, c->layer, c->dirx, c->diry };
        stepData[i] = s;
    }
    *charactersPtr = stepData;
    return count;
}

int ECM_PerformTest(int testID, int nrCharacters)
{
    (void)testID;
    for (int i = 0; i < nrCharacters; i++) ECM_AddCharacter((float)i, 0, 0, "default", -1);
    return 1;
}

int ECM_ResetSimulation(void)
{
    count = 0;
    return 1;
}

void ECM_Cleanup(void)
{
    free(characters);
    free(stepData);
    characters = NULL;
    stepData = NULL;
    count = capacity = 0;
    environmentLoaded = ecmReady = running = 0;
}

float Getalletje(void)
{
    return (float)count;
}
