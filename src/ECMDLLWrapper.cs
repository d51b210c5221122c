/*
 * Declares the P/Invoke entry points of the native ECMFramework library for loading data, running
 * the simulation and managing characters. ECM_DoSimulationStep_ wraps the raw step call and copies
 * its per-character results into a managed array.
 */
using System;
using System.Runtime.InteropServices;

public static class ECMDLLWrapper
{
    [DllImport("ECMFramework")]
    public static extern bool ECM_LoadEnvironment(string filename);

    [DllImport("ECMFramework")]
    public static extern bool ECM_LoadECM(string filename);

    [DllImport("ECMFramework")]
    public static extern bool ECM_ComputeECM();

    [DllImport("ECMFramework")]
    public static extern bool ECM_SaveECM(string filename);

    [DllImport("ECMFramework")]
    public static extern bool ECM_StartSimulation(float timeStep, int seed);

    [DllImport("ECMFramework")]
    public static extern bool ECM_LoadCharacterSettings(string filename);

    /// <summary>
    /// Sequential layout ties the field order and types to the native per-character record, so
    /// fields must keep this order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    [Serializable()]
    public struct CharacterStepData
    {
        public int id;
        public double x;
        public double y;
        public int layer;
        public double dirx;
        public double diry;
    }

    [DllImport("ECMFramework")]
    private static extern int ECM_DoSimulationStep(ref IntPtr charactersPtr);
    
    [DllImport("ECMFramework")]
    public static extern bool ECM_PerformTest(int testID, int nrCharacters);

    /// <summary>
    /// Returns the id the library assigns. The callers shown pass Unity x and z as the simulation's
    /// x and y.
    /// </summary>
    [DllImport("ECMFramework")]
    public static extern int ECM_AddCharacter(float x, float y, int layer, String settingsName = "default", int id = -1);

    [DllImport("ECMFramework")]
    public static extern bool ECM_SetCharacterGoal(int characterID, float x, float y, int layer, float radius);

    [DllImport("ECMFramework")]
    public static extern bool ECM_RemoveCharacter(int characterID);

    [DllImport("ECMFramework")]
    public static extern bool ECM_ResetSimulation();

    [DllImport("ECMFramework")]
    public static extern void ECM_Cleanup();

    [DllImport("ECMFramework")]
    public static extern float Getalletje();

    /// <summary>
    /// The native call returns the character count and points characters at a contiguous block of
    /// records. Record i is read at base + i * rawsize, so element 2 starts two struct sizes past
    /// the base. With a count of zero, the loop never reads the pointer.
    /// </summary>
    public static CharacterStepData[] ECM_DoSimulationStep_()
    {
        IntPtr characters = IntPtr.Zero;
        int numberOfCharacters = ECM_DoSimulationStep(ref characters);

        // create a managed array
        CharacterStepData[] managedCharacters = new CharacterStepData[numberOfCharacters];

        int rawsize = Marshal.SizeOf(typeof(CharacterStepData));
        for (int i = 0; i < managedCharacters.Length; i++)
        {
            IntPtr pos = new IntPtr(characters.ToInt64() + rawsize * i);
            managedCharacters[i] = (CharacterStepData)Marshal.PtrToStructure(pos, typeof(CharacterStepData));
        }
        return managedCharacters;
    }
}
