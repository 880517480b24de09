/*
 * Contract for an identified byte payload that can deep-copy itself.
 */
namespace Snap.Core.Common;

public interface IBritezaData
{
    byte[] Data { get; }
    string Identifier { get; }
    IBritezaData DeepCopy();
}
