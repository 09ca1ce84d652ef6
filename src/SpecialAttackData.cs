/// <summary>
/// Records a special attack by id and attack name at a given tick.
/// </summary>
public struct SpecialAttackData
{
    public string _id;
    public string _attack;
    public int _tick;
}
