namespace iDetector
{
    /// <summary>
    /// nop_type of a tb_operator_record row written by the MAC dispatcher; the values follow
    /// Enum_MACState (3 = being written, 4 = written).
    /// </summary>
    public enum OperationType
    {
        OP_USEMAC = (int)Enum_MACState.enum_state_applied,
    }
}
