namespace Briteza.IrAbstractionComponent.Utilities.BritezaMicroIr
{
    /// <summary>
    /// Command codes of the BRITEZA-Micro chip that BritezaMicroCommunicationConstants does not
    /// list; 0x08 is the one code left free between them.
    /// </summary>
    internal enum BritezaMicroIrCommandType : ushort
    {
        ActivateTransceiver = 0x08
    }
}
