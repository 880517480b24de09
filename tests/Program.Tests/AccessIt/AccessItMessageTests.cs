using System.Linq;
using Briteza.AccessIt;
using Xunit;

namespace Program.Tests.AccessIt
{
    /// <summary>
    /// The bytes AccessItMessage builds for keyboard and mouse events: [message id, payload length, payload].
    /// </summary>
    public class AccessItMessageTests
    {
        private static byte[][] Encode(AccessItEvent aevent) =>
            AccessItMessage.CreateFromEvent(aevent)?.Select(m => m.Data).ToArray();

        [Fact]
        public void ShiftedKeyStrokeIsOneStrokeWithModifiersMessage()
        {
            // Shift + A, as the US layout types a capital A.
            var messages = Encode(KeyboardEvent.A + KeyboardEvent.LShift + KeyboardEvent.Stroke);

            Assert.Equal(new[] { new byte[] { 0x03, 2, 0x02, 0x04 } }, messages);
        }

        public static TheoryData<AccessItEvent, byte[][]> KeyboardCases => new TheoryData<AccessItEvent, byte[][]>
        {
            // A stroke without modifiers sends one plain stroke per key.
            { KeyboardEvent.A + KeyboardEvent.B + KeyboardEvent.Stroke,
                new[] { new byte[] { 0x02, 1, 0x04 }, new byte[] { 0x02, 1, 0x05 } } },
            // A modifier-only press sets the modifiers alone.
            { KeyboardEvent.LCtrl + KeyboardEvent.LAlt + KeyboardEvent.Press,
                new[] { new byte[] { 0x01, 1, 0x05 } } },
            // A press holds at most six keys per report: eight keys make two reports.
            { KeyboardEvent.A + KeyboardEvent.B + KeyboardEvent.C + KeyboardEvent.D + KeyboardEvent.E
                + KeyboardEvent.F + KeyboardEvent.G + KeyboardEvent.H + KeyboardEvent.LShift + KeyboardEvent.Press,
                new[]
                {
                    new byte[] { 0x00, 8, 0x02, 6, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09 },
                    new byte[] { 0x00, 8, 0x02, 6, 0x0a, 0x0b, 0, 0, 0, 0 }
                } },
            // A release clears every key and modifier, whatever the event lists.
            { KeyboardEvent.A + KeyboardEvent.LShift + KeyboardEvent.Release,
                new[] { new byte[] { 0x00, 8, 0, 6, 0, 0, 0, 0, 0, 0 } } },
            // Neither pressed nor released: nothing to send.
            { KeyboardEvent.A, null },
        };

        [Theory]
        [MemberData(nameof(KeyboardCases))]
        public void KeyboardEventsEncodeByPressAndRelease(AccessItEvent aevent, byte[][] expected)
        {
            Assert.Equal(expected, Encode(aevent));
        }

        public static TheoryData<AccessItEvent, byte[][]> MouseCases => new TheoryData<AccessItEvent, byte[][]>
        {
            { MouseEvent.LeftClick + MouseEvent.RightClick, new[] { new byte[] { 0x25, 1, 0x03 } } },
            // A held button is set down; releasing all buttons sets none.
            { MouseEvent.MiddlePress, new[] { new byte[] { 0x21, 1, 0x04 } } },
            { MouseEvent.LeftRelease + MouseEvent.RightRelease + MouseEvent.MiddleRelease, new[] { new byte[] { 0x21, 1, 0x00 } } },
            // Moves go low byte first: -3 is FD FF.
            { MouseEvent.WithMove(-3, 2), new[] { new byte[] { 0x22, 4, 0xfd, 0xff, 0x02, 0x00 } } },
            { MouseEvent.WithMove(0, 0), null },
            // A button change wins over a move in the same event.
            { MouseEvent.LeftPress + MouseEvent.WithMove(5, 5), new[] { new byte[] { 0x21, 1, 0x01 } } },
            // A continuous move sends only the continuous-move message.
            { MouseEvent.WithMove(5, -1) + MouseEvent.ContinuousMove, new[] { new byte[] { 0x23, 4, 0x05, 0x00, 0xff, 0xff } } },
        };

        [Theory]
        [MemberData(nameof(MouseCases))]
        public void MouseEventsEncodeClicksButtonsAndMoves(AccessItEvent aevent, byte[][] expected)
        {
            Assert.Equal(expected, Encode(aevent));
        }
    }
}
