using System;
using System.Collections.Generic;
using MvvmCross.ViewModels;
using Snap.Core.Commands;
using Snap.Core.Commands.AccessIt;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt
{
    /// <summary>
    /// Snap ViewModel for editing AccessItSendMouseMovement action
    /// </summary>
    public class SendMouseMovementParametersViewModel : SnapViewModelBase, ICommandParametersEditorViewModel, IParentEditorViewModel, IEditorViewModel, ILocalizable
    {
        /// <summary>
        /// The command is edited in place, so every change to X, Y, Delay or MoveContinuously goes
        /// straight into it.
        /// </summary>
        private readonly AccessItSendMove _command;
        private readonly Action _onDone;
        private readonly string _parentTitleKey;
        /// <summary>
        /// Always a magnitude as typed. The West case gets its sign later, from _plotData.Latitude.
        /// </summary>
        private int _distance;
        /// <summary>
        /// Null until a valid command is loaded or the graph is hit. While it is null, command X
        /// and Y are never written.
        /// </summary>
        private PlotData _plotData;
        private string _sanitizedDistanceInputText;

        /// <summary>
        /// Value is used to scale indicator frame for
        /// snap layout requirement(i.e. div-4)..
        /// </summary>
        public float IndicatorScale { get; } = 0.15f;

        public Type ActualViewModelType { get; } = typeof(SendMouseMovementParametersViewModel);

        /// <summary>
        /// Meta data used to define the angular distplacement of the
        /// sneading move.
        /// </summary>
        private class PlotData
        {
            public float Angle { get; set; }
            public Longitude Longitude { get; set; }
            public Latitude Latitude { get; set; }
        }

        /// <summary>
        /// Designates if the y component of the send move's given x and y position is positive 
        /// or negative.
        /// </summary>
        private enum Longitude
        {
            North = 0,
            South = 1
        };

        /// <summary>
        /// Designates if the x component of the send move's given x and y position is positive 
        /// or negative.
        /// </summary>
        private enum Latitude
        {
            East = 0,
            West = 1
        };

        /// <summary>
        /// Source for snap angle sets.
        /// </summary>
        private static int[] SnapAngles { get; } = { 0, 45, 90 };

        /// <summary>
        /// Source for snap angle theshold bias adjustments.
        /// </summary>
        private static int SnapAngleTheshold { get; } = 4;

        public BritezaColor GraphIndicatorColor = BritezaColors.Teal;
        public float GraphStrokeW { get; } = 2f;
        public BritezaColor GraphStrokeColor => BritezaColors.Gray;

        /// <summary>
        /// Branded title text of the parent editor.
        /// </summary>
        private string _parentTitle;
        public string ParentTitle
        {
            get { return _parentTitle; }
            private set
            {
                if (string.Equals(_parentTitle, value))
                    return;
                _parentTitle = value;
                RaisePropertyChanged(() => ParentTitle);
            }
        }

        /// <summary>
        /// Localized title text label for distance section.
        /// </summary>
        private string _distanceText;
        public string DistanceText
        {
            get { return _distanceText; }
            private set
            {
                if (string.Equals(_distanceText, value))
                    return;
                _distanceText = value;
                RaisePropertyChanged(() => DistanceText);
            }
        }

        /// <summary>
        /// Localized title text label for continuous section.
        /// </summary>
        private string _continuousText;
        public string ContinuousText
        {
            get { return _continuousText; }
            private set
            {
                if (string.Equals(_continuousText, value))
                    return;
                _continuousText = value;
                RaisePropertyChanged(() => ContinuousText);
            }
        }

        /// <summary>
        /// Localized title text label for notes section.
        /// </summary>
        private string _notesText;
        public string NotesText
        {
            get { return _notesText; }
            private set
            {
                if (string.Equals(_notesText, value))
                    return;
                _notesText = value;
                RaisePropertyChanged(() => NotesText);
            }
        }

        /// <summary>
        /// Localized title text label for direction section.
        /// </summary>
        private string _directionText;
        public string DirectionText
        {
            get { return _directionText; }
            private set
            {
                if (string.Equals(_directionText, value))
                    return;
                _directionText = value;
                RaisePropertyChanged(() => DirectionText);
            }
        }

        /// <summary>
        /// Localized title text label for units section.
        /// </summary>
        private string _unitsText;
        public string UnitsText
        {
            get { return _unitsText; }
            private set
            {
                if (string.Equals(_unitsText, value))
                    return;
                _unitsText = value;
                RaisePropertyChanged(() => UnitsText);
            }
        }

        /// <summary>
        /// Localized title text label for the move delay section.
        /// </summary>
        private string _delayMoveText;
        public string DelayMoveText
        {
            get { return _delayMoveText; }
            private set
            {
                if (string.Equals(_delayMoveText, value))
                    return;
                _delayMoveText = value;
                RaisePropertyChanged(() => DelayMoveText);
            }
        }

        /// <summary>
        /// Text value of the delay time button in the continuous ui section.
        /// </summary>
        public string DelayTimeText => (DelayTime == 0) ? Strings.AccessItEventDelayNone : $"{(DelayTime / 1000.0f):F1}s";

        /// <summary>
        /// State of the delay time ui control.
        /// </summary>
        public bool IsDelayTimeEnabled => !MoveContinuously;

        /// <summary>
        /// Rect position of the snap layout container.
        /// </summary>
        private BritezaRect _containerFrame;
        public BritezaRect ContainerFrame
        {
            get { return _containerFrame; }
            private set
            {
                if (EqualityComparer<BritezaRect>.Default.Equals(_containerFrame, value))
                    return;
                _containerFrame = value;
                RaisePropertyChanged(() => ContainerFrame);
            }
        }

        /// <summary>
        /// Rect position of the inner(snap layout) graph view.
        /// </summary>
        private BritezaRect _graphFrame;
        public BritezaRect GraphFrame
        {
            get { return _graphFrame; }
            private set
            {
                if (EqualityComparer<BritezaRect>.Default.Equals(_graphFrame, value))
                    return;
                _graphFrame = value;
                RaisePropertyChanged(() => GraphFrame);
            }
        }

        /// <summary>
        /// Rect position of the indicator view.
        /// </summary>
        private BritezaRect _indicatorFrame;
        public BritezaRect IndicatorFrame
        {
            get { return _indicatorFrame; }
            private set
            {
                if (EqualityComparer<BritezaRect>.Default.Equals(_indicatorFrame, value))
                    return;
                _indicatorFrame = value;
                RaisePropertyChanged(() => IndicatorFrame);
            }
        }

        /// <summary>
        /// Value object created from the graph frame used to compute indicator positions and
        /// angular positions.
        /// </summary>
        private GraphMetrics _graphMetrics;
        public GraphMetrics GraphMetrics
        {
            get { return _graphMetrics; }
            private set
            {
                if (Equals(_graphMetrics, value))
                    return;
                _graphMetrics = value;
                RaisePropertyChanged(() => GraphMetrics);
            }
        }

        /// <summary>
        /// Ui value for move continuously switch.
        /// </summary>
        public bool MoveContinuously
        {
            get { return _command.MoveContinuously; }
            set
            {
                if (MoveContinuously == value)
                    return;
                _command.MoveContinuously = value;
                // IsDelayTimeEnabled is derived from MoveContinuously, so it has to be announced
                // too.
                RaisePropertyChanged(() => IsDelayTimeEnabled);
                RaisePropertyChanged(() => MoveContinuously);
            }
        }

        /// <summary>
        /// Ui value for the distance input control.
        /// </summary>
        public string DistanceInputText
        {
            get { return _sanitizedDistanceInputText; }
            set
            {
                // Compared with the last accepted text, so re-entering the same valid text does
                // nothing.
                if (string.Equals(_sanitizedDistanceInputText, value))
                    return;

                // allow empty strings
                if (string.IsNullOrEmpty(value))
                {
                    _sanitizedDistanceInputText = value;
                    Distance = 0;
                    return;
                }

                // sanitize input
                var intValue = 0;
                // int.TryParse accepts a leading sign and surrounding whitespace. Text outside the
                // int range fails and is rejected like other invalid input.
                var parseSucceeded = int.TryParse(value, out intValue);
                if (parseSucceeded)
                {
                    _sanitizedDistanceInputText = value;
                    Distance = intValue;
                }
                else
                {
                    // force a re-render of the textBox.. this will undo any input that was not valid
                    // in this case a non numeric input.
                    RaisePropertyChanged(() => DistanceInputText);
                }
            }
        }

        /// <summary>
        /// Ui value for the distance value type int parsed from the distance input.
        /// </summary>
        public int Distance
        {
            get { return _distance; }
            set
            {
                if (_distance == value)
                    return;
                _distance = value;
                RaisePropertyChanged(() => Distance);
                // Every distance change rewrites command X and Y along the current direction.
                OnDistanceOrPlotDataUpdated();
            }
        }

        /// <summary>
        /// The delay time value in milliseconds.
        /// </summary>
        public int DelayTime
        {
            get { return _command.Delay; }
            set
            {
                if (DelayTime == value)
                    return;
                _command.Delay = value;
                // DelayTimeText is derived. For example, 1500 ms shows as "1.5s" and 0 shows the
                // "none" string.
                RaisePropertyChanged(() => DelayTimeText);
                RaisePropertyChanged(() => DelayTime);
            }
        }

        public CommandHandler Command => _command;

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="command">sendmove command from action properties view model</param>
        /// <param name="editor">mvvm editor instance.</param>
        /// <param name="parentTitleKey">title section of the action.</param>
        /// <param name="onDone">action callback.</param>
        public SendMouseMovementParametersViewModel(AccessItSendMove command, IPageSetEditor editor, string parentTitleKey, Action onDone)
        {
            _command = command;
            _parentTitleKey = parentTitleKey;
            _onDone = onDone;
            Editor = editor;
            Init();
            Localize();
        }

        /// <summary>
        /// Fetch and initialize the current distance, delay and positions
        /// form the sendmove command.
        /// </summary>
        private void Init()
        {
            // When the command is not valid, distance stays 0, the input text stays null and the
            // indicator is centred.
            if (_command.IsValid(Editor?.PageSet))
            {
                // Writes the field, not the property, so no notification is raised and command X
                // and Y are not recomputed during construction.
                _distance = _command.ComputeDistance();
                _sanitizedDistanceInputText = _distance.ToString();

                var xPlotCoord = _command.X;
                // Command Y is the negated plot Y (see OnDistanceOrPlotDataUpdated). For example,
                // command (10, -10) becomes plot (10, 10): North-East at 45°.
                var yPlotCoord = _command.Y * (-1);
                UpdatePlotData(xPlotCoord, yPlotCoord);
            }
        }
        private string _pageTitleText;
        public string PageTitleText
        {
            get { return _pageTitleText; }
            private set
            {
                if (string.Equals(_pageTitleText, value))
                    return;
                _pageTitleText = value;
                RaisePropertyChanged(() => PageTitleText);
            }
        }

        public void Localize()
        {
            PageTitleText = Strings.AccessItSendMouseMovementCmdName;
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            DistanceText = Strings.AccessItSendMouseMovementParametersDistanceText;
            ContinuousText = Strings.AccessItSendMouseMovementParametersContinuousText;
            DirectionText = Strings.AccessItSendMouseMovementParametersDirectionText;
            NotesText = Strings.AccessItSendMouseMovementParametersNotesText;
            UnitsText = Strings.AccessItSendMouseMovementParametersUnitsText;
            DelayMoveText = Strings.AccessItSendMouseMovementDelayText;
            // An open sub-editor is re-localized too.
            SubEditorViewModel?.TryLocalize();
        }

        private IPageSetEditor _editor;
        public IPageSetEditor Editor
        {
            get { return _editor; }
            set
            {
                if (Equals(_editor, value))
                    return;
                _editor = value;
                RaisePropertyChanged(() => Editor);
            }
        }

        /// <summary>
        /// Creates the sub editor view model instance.
        /// </summary>
        /// <param name="subEditor">The sub editor type identifier</param>
        public void ShowSubEditor(SendMouseMovementParametersSubEditor subEditor)
        {
            switch (subEditor)
            {
                case SendMouseMovementParametersSubEditor.DelayTime:
                    // The delay sub-editor edits DelayTime by property name. Its callback closes
                    // it again.
                    SubEditorViewModel = AccessItDelayTimeViewModel.Factory(Editor, this, nameof(DelayTime), nameof(Strings.AccessItSendMouseMovementDelayText), nameof(Strings.AccessItSendMouseMovementCmdName), OnDelayTimeUpdated);
                    break;
            }
        }

        private void OnDelayTimeUpdated()
        {
            // Clearing the sub-editor closes it.
            SubEditorViewModel = null;
        }

        private IMvxViewModel _subEditorViewModel;
        public IMvxViewModel SubEditorViewModel
        {
            get => _subEditorViewModel;
            set
            {
                if (Equals(_subEditorViewModel, value))
                    return;

                _subEditorViewModel = value;
                RaisePropertyChanged(() => SubEditorViewModel);
            }
        }

        /// <summary>
        /// Updates the graph and indictor with the new container frame.
        /// </summary>
        /// <param name="containerW">Outer width of the snap container frame.</param>
        /// <param name="containerH">Outer height of the snap container frame.</param>
        public void UpdateFrames(float containerW, float containerH)
        {
            // The container is the largest centred square. For example, 400×300 gives the frame
            // (50, 0, 300, 300).
            var smallestDim = Math.Min(containerW, containerH);
            ContainerFrame = new BritezaRect((containerW - smallestDim) / 2, (containerH - smallestDim) / 2, smallestDim, smallestDim);
            // The graph metrics must be set before the indicator frame, which reads GraphMetrics.
            SetGraphData();
            SetIndicatorFrame();
        }

        /// <summary>
        /// Graph event to handle graph hits.
        /// </summary>
        /// <param name="position"></param>
        public void OnGraphHit(BritezaPoint position)
        {
            // Converts view coordinates into Cartesian space around the centre, with Y pointing
            // up. GraphMetrics is only assigned by UpdateFrames.
            var xPosInCartisianSpace = position.X - GraphMetrics.CenterX;
            var yPosInCartisianSpace = (position.Y - GraphMetrics.CenterY) * -1;
            UpdatePlotData(xPosInCartisianSpace, yPosInCartisianSpace);
            // The current distance is kept; only the direction changes.
            OnDistanceOrPlotDataUpdated();
            SetIndicatorFrame();
        }

        /// <summary>
        /// Updates the graph frame, and dependant UI elements and value types.
        /// </summary>
        private void SetGraphData()
        {
            var containerSize = ContainerFrame.Width;

            // Do not change frame size, since we want indicator to be fully visible
            // Snap container frame is computed this way. Set graph frame accordingly. 
            // To avoid confusion, indicator graph frame is called container frame
            GraphFrame = new BritezaRect(0, 0, containerSize, containerSize);

            // Graph size is same as the indicator size
            var scaledW = containerSize * IndicatorScale;
            var scaledH = containerSize * IndicatorScale;

            // This is the distance where the lines should cease to exit
            // Graph stroke width is added to prevent lines from going beneath the indicator
            // This gives the graph a border feel
            var strokeWidthMid = GraphStrokeW / 2;
            var radiusMid = (scaledW / 2) + strokeWidthMid;
            var radiusMidH = (scaledH / 2) + strokeWidthMid;

            // Move the frame to the mid of the graph on both x & y axis
            var graphInnerLeft = GraphFrame.Left + radiusMid;
            var graphInnerTop = GraphFrame.Top + radiusMidH;

            // Shrink the frame but ensure that feels start within the container. 
            // We do not want indicator to go beyond the container frame
            var graphInnerWidth = GraphFrame.Width - radiusMid * 2;
            var graphInnerHeight = GraphFrame.Height - radiusMidH * 2;

            // For a 300 container: indicator 45, radius 22.5 + 1 = 23.5, inner frame (23.5, 23.5,
            // 253, 253).
            var graphInnerFrame = new BritezaRect(graphInnerLeft, graphInnerTop, graphInnerWidth, graphInnerHeight);
            GraphMetrics = new GraphMetrics(graphInnerFrame);
        }

        /// <summary>
        /// Updates the indicator frame based on the plot data.
        /// </summary>
        private void SetIndicatorFrame()
        {
            var containerSize = ContainerFrame.Width;
            var scaledW = containerSize * IndicatorScale;
            var scaledH = containerSize * IndicatorScale;
            if (_plotData == null)
            {
                // With no direction yet, the indicator sits in the centre of the container.
                IndicatorFrame = new BritezaRect((containerSize - scaledW) / 2, (containerSize - scaledW) / 2, scaledW, scaledW);
                return;
            }

            // The indicator always sits on the rim at GraphMetrics.Radius. Only the direction is
            // shown, never the typed distance.
            var distance = GraphMetrics.Radius;
            if (_plotData.Latitude == Latitude.West)
                distance *= -1;

            var sin = (float)(Math.Sin(_plotData.Angle));
            var hyp1 = (float)(Math.Cos(_plotData.Angle)) * distance;
            var hyp2 = sin * distance;
            var xPos = hyp1 + GraphMetrics.CenterX;
            // Screen Y grows downward, so the Cartesian Y is negated back.
            var yPos = (hyp2 * -1) + GraphMetrics.CenterY;

            var rectW = scaledW; // indicator size
            var rectH = scaledH; // indicator size
            var rectX = xPos - (rectW / 2);
            var rectY = yPos - (rectH / 2);
            IndicatorFrame = new BritezaRect(rectX, rectY, rectW, rectH);
        }

        /// <summary>
        /// Updates the plot meta data.
        /// </summary>
        /// <param name="xPosInCartisianSpace">x position on the graph.</param>
        /// <param name="yPosInCartisianSpace">y position on the graph.</param>
        private void UpdatePlotData(float xPosInCartisianSpace, float yPosInCartisianSpace)
        {
            // Zero on either axis counts as North or East.
            var longitude = yPosInCartisianSpace >= 0 ? Longitude.North : Longitude.South;
            var latitude = xPosInCartisianSpace >= 0 ? Latitude.East : Latitude.West;
            float angleInRadians;
            // Guards the division below. A point straight above or below the centre gets ±90°
            // instead.
            if (xPosInCartisianSpace != 0)
            {
                // Atan only returns -90°..90°, so the quadrant lives in Latitude. For example,
                // plot (-10, 10) gives -45° with West, and the negated distance then yields x < 0,
                // y > 0.
                angleInRadians = (float)Math.Atan(yPosInCartisianSpace / xPosInCartisianSpace);
                angleInRadians = TrySnapAngle(angleInRadians);
            }
            else
            {
                var t = longitude == Longitude.North ? 1 : -1;
                angleInRadians = SnapUtils.DegreesToRadians(90 * t);
            }
            _plotData = new PlotData
            {
                Longitude = longitude,
                Latitude = latitude,
                Angle = angleInRadians
            };
        }

        /// <summary>
        /// Updates the X and Y component values of the send move command
        /// from the distance and plot data.
        /// </summary>
        private void OnDistanceOrPlotDataUpdated()
        {
            if (_plotData == null)
                return;

            var distance = _distance;
            // Atan's angle only covers East. The West half is reached by negating the distance,
            // which flips both components.
            if (_plotData.Latitude == Latitude.West)
                distance *= (-1);

            var sin = (float)(Math.Sin(_plotData.Angle));
            var hyp1 = (float)(Math.Cos(_plotData.Angle));
            // cos(90°) in float arithmetic is a tiny non-zero value. Flushing it keeps vertical
            // moves at X = 0 exactly, and likewise for sin on horizontal moves.
            if (Math.Abs(hyp1) < 0.000001f)
            {
                hyp1 = 0;
            }

            if (Math.Abs(sin) < 0.000001f)
            {
                sin = 0;
            }

            var x = hyp1 * distance;
            var y = sin * distance;

            _command.X = x;
            // Converts plot Y (up is positive) back to command Y.
            _command.Y = y * (-1);
        }

        /// <summary>
        /// Attempts to conform angles to predefined angles with in
        /// a fixed threshold.
        /// </summary>
        /// <param name="angleInRadians">current angle</param>
        /// <returns>target angle</returns>
        private float TrySnapAngle(float angleInRadians)
        {
            var angleInDegrees = SnapUtils.RadiansToDegrees(angleInRadians);
            // Snapping works on the magnitude and restores the sign afterwards. An angle of
            // exactly 0 gets t = -1, which still snaps to 0.
            var t = angleInDegrees > 0.0 ? 1 : -1;
            angleInDegrees *= t;
            foreach (var snapAngle in SnapAngles)
            {
                var snapMin = snapAngle - SnapAngleTheshold;
                var snapMax = snapAngle + SnapAngleTheshold;
                // With a threshold of 4, the bands are 0..4 → 0, 41..49 → 45 and 86..90 → 90. For
                // example, 47° becomes 45° and 30° is left unchanged.
                if (angleInDegrees >= snapMin && angleInDegrees <= snapMax)
                {
                    return SnapUtils.DegreesToRadians(snapAngle * t);
                }
            }

            // Returns the original signed radians when no band matches.
            return angleInRadians;
        }
    }
}
