namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Chooses whether a custom shape action uses its shapeName or its shapeIndex field. Serialized
    /// values in the inspector map to this enum's order.
    /// </summary>
    public class RandomEyes3dNameIndex
    {
        public enum Shape
        {
            Name,
            Index
        };
    }
}

// Named by the actions' using directives; it holds no types of its own.
namespace CrazyMinnow.SALSA.SamplesActions
{
}
