namespace Component_MusicXml
{
    //<xs:simpleType name="number-or-normal">
    // The readers that would give it (letter-spacing, line-height) always give null.
    [ModelType("simpleType")]
    public class NumberOrNormal
    {
    }
}
