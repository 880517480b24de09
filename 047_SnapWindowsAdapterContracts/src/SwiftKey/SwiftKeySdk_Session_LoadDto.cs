/*
 * Names the session and model set description handles that SwiftKeySdk_Session_Load takes.
 */
using System;

namespace Snap.Windows.Adapter.Contracts.SwiftKey
{
    public class SwiftKeySdk_Session_LoadDto
    {
        public Guid SessionId { get; set; }
        public Guid ModelSetDescriptionId { get; set; }
    }
}
