namespace iDetector.AttrVisibilityManager
{
    /// <summary>
    /// Bit positions in the user's authority mask (Prop_Attr_Authority / GetAuthority()); factory
    /// mode is bit 14 (0x4000), the bit the template pages test directly.
    /// </summary>
    public enum AuthorityItem
    {
        FactoryMode = 14,
    }
}
