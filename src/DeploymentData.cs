/// <summary>
/// Places an entity, by id, at grid cell X, Z.
/// </summary>
public struct DeploymentData
{
    public string _id;
    public int _posX;
    public int _posZ;
}
