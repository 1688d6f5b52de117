/// <summary>
/// Saved in PlayerPrefs by number, so reordering the members changes what saved modes load as.
/// </summary>
public enum Mode
{
    ZEROPLAYER,
    ONEPLAYER,
    TWOPLAYER
}
