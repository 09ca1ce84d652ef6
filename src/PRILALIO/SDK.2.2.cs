namespace PRILALIO
{
    public static partial class SDK
    {
    }
}
