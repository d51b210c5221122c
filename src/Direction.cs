/// <summary>
/// The way a route leaves an intersection. The order matters: Random.Range(0, 3) draws Left,
/// Right or Straight and never Uturn.
/// </summary>
public enum Direction
{
    Left,
    Right,
    Straight,
    Uturn
}
