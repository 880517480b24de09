/*
 * Turns keyboard and mouse events into byte messages for the device, each laid out as a message
 * id, a payload length and the payload. CreateFromEvent picks the encoder by event type and
 * returns an array of messages, or null when the type is unknown or nothing needs sending.
 * Keyboard events become stroke, set-modifier or key report messages, depending on whether they
 * press, release or do both. Mouse events become an optional click message and then one combined
 * report, button, move or scroll message, with any continuous move added last.
 */
using System.Collections.Generic;
namespace Briteza.AccessIt
{
    public class AccessItMessage
    {
        private static byte MsgId_Kb_Report = 0;
        private static byte MsgId_Kb_SetModifiers = 1;
        private static byte MsgId_Kb_Stroke = 2;
        private static byte MsgId_Kb_StrokeWithModifiers = 3;

        public static byte MsgId_Kb_OutReport = 0x80;

        private static byte MsgId_Mouse_Report = 0x20;
        private static byte MsgId_Mouse_SetKeys = 0x21;
        private static byte MsgId_Mouse_Move = 0x22;
        private static byte MsgId_Mouse_MoveCont = 0x23;
        private static byte MsgId_Mouse_Scroll = 0x24;
        private static byte MsgId_Mouse_Click = 0x25;

        private static byte MouseBtn_Left = 0x01;
        private static byte MouseBtn_Right = 0x02;
        private static byte MouseBtn_Middle = 0x04;

        /// <summary>
        /// Bytes ready to send: first the message id, then the count of bytes that follow it.
        /// </summary>
        public byte[] Data { get; private set; }

        private AccessItMessage(byte[] data)
        {
            Data = data;
        }
        public static AccessItMessage[] CreateFromEvent(AccessItEvent aevent)
        {
            if (aevent is KeyboardEvent kbevent)
                return CreateFromKeyboardEvent(kbevent);
            else if (aevent is MouseEvent msevent)
                return CreateFromMouseEvent(msevent);

            // Events that are neither keyboard nor mouse events yield null, not an empty array.
            return null;
        }
        private static AccessItMessage[] CreateFromKeyboardEvent(KeyboardEvent kevent)
        {
            List<AccessItMessage> msgs = new List<AccessItMessage>();

            // A click sends one stroke message per key, with the modifiers in the same message
            // when any are set; an empty key list sends nothing.
            if (kevent.HasPress && kevent.HasRelease) // Click
            {
                foreach (var key in kevent.Keys)
                {
                    if (kevent.Modifiers != 0)
                        msgs.Add(new AccessItMessage(new byte[] { AccessItMessage.MsgId_Kb_StrokeWithModifiers, 2, kevent.Modifiers, key }));
                    else
                        msgs.Add(new AccessItMessage(new byte[] { AccessItMessage.MsgId_Kb_Stroke, 1, key }));
                }
            }
            else if (kevent.HasPress && !kevent.HasRelease) // Press
            {
                // Modifiers with no keys go out as a set-modifier message instead of a report.
                if (kevent.Keys.Count == 0 && kevent.Modifiers != 0)
                {
                    msgs.Add(new AccessItMessage(new byte[] { AccessItMessage.MsgId_Kb_SetModifiers, 1, kevent.Modifiers }));
                }
                else
                {
                    // Keys go out in reports of up to six slots, each carrying the modifiers;
                    // eight keys give one full report and a second with two keys and four zero
                    // slots.
                    for (int i = 0; i < kevent.Keys.Count;)
                    {
                        var data = new byte[] { AccessItMessage.MsgId_Kb_Report, 8, kevent.Modifiers, 6, 0, 0, 0, 0, 0, 0 };
                        int c = 0;
                        for (; c < 6 && c < kevent.Keys.Count - i;)
                        {
                            data[4 + c] = kevent.Keys[i + c];
                            c++;
                        }
                        i += c;
                        msgs.Add(new AccessItMessage(data));
                    }
                }
            }
            else if (kevent.HasRelease)
            {
                // A release sends one report with no modifiers and no keys, whatever keys the
                // event names.
                msgs.Add(new AccessItMessage(new byte[] { AccessItMessage.MsgId_Kb_Report, 8, 0, 6, 0, 0, 0, 0, 0, 0 }));
            }
            // An event that neither presses nor releases, or a press with no keys and no
            // modifiers, reaches here empty and returns null.
            if (msgs.Count > 0)
                return msgs.ToArray();
            return null;
        }
        private static AccessItMessage[] CreateFromMouseEvent(MouseEvent mevent)
        {
            List<AccessItMessage> msgs = new List<AccessItMessage>();

            byte clickbtns = 0;

            // both press and release for 'click'
            if (mevent.LPress && mevent.LRelease)
                clickbtns |= MouseBtn_Left;
            if (mevent.RPress && mevent.RRelease)
                clickbtns |= MouseBtn_Right;
            if (mevent.MPress && mevent.MRelease)
                clickbtns |= MouseBtn_Middle;

            // Every button that is both pressed and released goes into one click message as a
            // bitmask.
            if (clickbtns != 0)
            {
                msgs.Add(new AccessItMessage(new byte[] { AccessItMessage.MsgId_Mouse_Click, 1, clickbtns }));
            }


            // Buttons already in the click mask are left out, so each button lands in at most one
            // of the click, press and release masks.
            byte pressbtns = 0;

            // only press for pressed buttons
            if (mevent.LPress && !clickbtns.HasFlag(MouseBtn_Left))
                pressbtns |= MouseBtn_Left;
            if (mevent.RPress && !clickbtns.HasFlag(MouseBtn_Right))
                pressbtns |= MouseBtn_Right;
            if (mevent.MPress && !clickbtns.HasFlag(MouseBtn_Middle))
                pressbtns |= MouseBtn_Middle;

            byte releasebtns = 0;

            // only release for release buttons
            if (mevent.LRelease && !clickbtns.HasFlag(MouseBtn_Left))
                releasebtns |= MouseBtn_Left;
            if (mevent.RRelease && !clickbtns.HasFlag(MouseBtn_Right))
                releasebtns |= MouseBtn_Right;
            if (mevent.MRelease && !clickbtns.HasFlag(MouseBtn_Middle))
                releasebtns |= MouseBtn_Middle;


            bool hasMove = mevent.X != null || mevent.Y != null;
            bool hasScroll = mevent.S != null;
            bool hasPress = pressbtns != 0 || releasebtns != 0;

            // A combined report is sent only when the event moves, scrolls and changes buttons at
            // once, and never for continuous events.
            bool sendTimedReport = hasMove && hasScroll && hasPress;
            if (mevent.IsContinuous)
                sendTimedReport = false;

            if (sendTimedReport)
            {
                short x = mevent.X ?? 0;
                short y = mevent.Y ?? 0;
                short s = mevent.S ?? 0;
                // Press-only and release-only masks never share a bit, so pressed buttons stay set
                // and released ones read as zero; a left press with a right release gives 0x01.
                int btns = pressbtns & ~releasebtns;
                // X and Y go out low byte first as 16-bit two's complement, so x = -2 gives 0xFE,
                // 0xFF; the scroll value keeps only its low byte.
                msgs.Add(new AccessItMessage(new byte[] { AccessItMessage.MsgId_Mouse_Report, 6, (byte)btns, (byte)((ushort)x & 0xff), (byte)(((ushort)x >> 8) & 0xff), (byte)((ushort)y & 0xff), (byte)(((ushort)y >> 8) & 0xff), (byte)s }));
            }
            else
            {
                // Otherwise at most one message is chosen: buttons first, then move, then scroll.
                // A zero move or zero scroll sends nothing, and a continuous event skips the move
                // branch.
                if (hasPress)
                {
                    int btns = pressbtns & ~releasebtns;
                    msgs.Add(new AccessItMessage(new byte[] { AccessItMessage.MsgId_Mouse_SetKeys, 1, (byte)btns }));
                }
                else if (hasMove && !mevent.IsContinuous)
                {
                    short x = mevent.X ?? 0;
                    short y = mevent.Y ?? 0;
                    if (x != 0 || y != 0)
                        msgs.Add(new AccessItMessage(new byte[] { AccessItMessage.MsgId_Mouse_Move, 4, (byte)((ushort)x & 0xff), (byte)(((ushort)x >> 8) & 0xff), (byte)((ushort)y & 0xff), (byte)(((ushort)y >> 8) & 0xff) }));
                }
                else if (hasScroll)
                {
                    short s = mevent.S ?? 0;
                    if (s != 0)
                        msgs.Add(new AccessItMessage(new byte[] { AccessItMessage.MsgId_Mouse_Scroll, 1, (byte)s }));
                }
            }

            // The continuous move uses its own message id and comes after any click, button or
            // scroll message.
            if (mevent.IsContinuous)
            {
                short x = mevent.X ?? 0;
                short y = mevent.Y ?? 0;
                if (x != 0 || y != 0)
                    msgs.Add(new AccessItMessage(new byte[] { AccessItMessage.MsgId_Mouse_MoveCont, 4, (byte)((ushort)x & 0xff), (byte)(((ushort)x >> 8) & 0xff), (byte)((ushort)y & 0xff), (byte)(((ushort)y >> 8) & 0xff) }));
            }

            if (msgs.Count > 0)
                return msgs.ToArray();
            else
                return null;
        }
    }
}
