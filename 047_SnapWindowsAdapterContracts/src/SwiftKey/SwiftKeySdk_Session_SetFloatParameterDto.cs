/*
 * Carries the arguments of SwiftKeySdk_Session_SetFloatParameter: a session handle, two strings
 * for target and property, and the float.
 */
using System;

namespace Snap.Windows.Adapter.Contracts.SwiftKey
{
    public class SwiftKeySdk_Session_SetFloatParameterDto
    {
        public Guid SessionId { get; set; }
        public string Target { get; set; }
        public string Property { get; set; }
        public float Value { get; set; }
    }
}
