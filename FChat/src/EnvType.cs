/*
 * setEnvironment casts an integer id to this enum: 0 is Alpha, 3 is Release.
 */
namespace FChat
{
    public enum EnvType
    {
        Alpha,
        Beta,
        ABTest,
        Release
    }
}
