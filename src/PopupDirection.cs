/// <summary>
/// The way a connector turns, as the indicator popups show it.
/// </summary>
public enum PopupDirection
{
    None,
    Left,
    Right,
    Straight
}
