/// <summary>
/// Per-age row keyed by Age, giving one float per character attribute and need, plus an aside text.
/// </summary>
public struct TBL_HumanAgeRate
{
    public int Age;
    public float Constitution;
    public float Wisdom;
    public float Charisma;
    public float Hunger;
    public float Sleep;
    public float Clean;
    public float EnvironmentNeed;
    public float Amusement;
    public float Feeling;
    public float BodyNeed;
    public string AsideText;
}
