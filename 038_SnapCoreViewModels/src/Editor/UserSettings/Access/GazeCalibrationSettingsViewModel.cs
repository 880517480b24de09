/*
 * Edits a user's gaze calibration options (number of points, eye to track, randomize and
 * step-through). It reads and writes them on the settings of the user who owns the editor's page
 * set. Each setter writes straight to those settings, saves them, then raises change
 * notifications; with no user, getters return the UserSettings defaults and setters only notify.
 * Setting Editor re-raises every dependent property, hands the editor to any sub-editor, and
 * replaces a one-way binding context between the settings object and the four option properties.
 * Localize fills the fixed label strings and the optional title.
 */
using System;
using System.ComponentModel;
using MvvmCross.Converters;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access;

public class GazeCalibrationSettingsViewModel : SnapViewModelBase, IParentEditorViewModel
{
    /// <summary>
    /// Pairs each view-model property with the settings property it mirrors. The table is shared by
    /// every instance and is only used when a settings object exists.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<GazeCalibrationSettingsViewModel, Core.EntityModel.UserSettings> UserSettingsBindingDescription = new() {
        { vm => vm.NumberOfPoints, m => m.GazeCalibrationNumberOfPoints },
        { vm => vm.EyeToTrack, m => m.GazeCalibrationEyeToTrack },
        { vm => vm.Randomize, m => m.GazeCalibrationRandomize },
        { vm => vm.Stepthrough, m => m.GazeCalibrationStepthrough },
    };
    private Core.DataModel.IPageSetEditor? _editor;

    public string? _titleKey = default!;

    private SimpleOneWayBindingContext<GazeCalibrationSettingsViewModel, Core.EntityModel.UserSettings>? _userSettingsBinding;

    private IMvxViewModel? _subEditorViewModel;

    public GazeCalibrationSettingsViewModel(Core.DataModel.IPageSetEditor? editor, string titleKey)
    {
        _titleKey = titleKey;
        // Assigned through the property rather than the field, so the settings binding is created
        // and notifications are raised before Localize fills the labels.
        Editor = editor;

        Localize();
    }

    /// <summary>
    /// Used by the value labels to turn enum values into display text.
    /// </summary>
    private IMvxValueConverter NumberOfPointsConverter { get; } = new GazeCalibrationNumberOfPointsValueConverter();

    private IMvxValueConverter EyeToTrackConverter { get; } = new GazeCalibrationEyeToTrackValueConverter();

    public IUser? CurrentUser => Editor?.PageSet?.User;

    public GazeCalibrationNumberOfPoints NumberOfPoints
    {
        // Falls back to the default whenever there is no editor, page set, user or settings.
        get { return CurrentUser?.Settings?.GazeCalibrationNumberOfPoints ?? Core.EntityModel.UserSettings.DefaultNumberOfCalibrationPoints; }
        set
        {
            // The comparison goes through the getter, defaults included, so assigning the default
            // while no user exists does nothing. Every real change to a user is saved immediately.
            if (NumberOfPoints == value) return;
            if (CurrentUser != null)
            {
                CurrentUser.Settings.GazeCalibrationNumberOfPoints = value;
                CurrentUser.Settings.Save(true);
            }

            // The value label is raised too, since it is derived from NumberOfPoints through the
            // converter.
            RaisePropertyChanged(nameof(NumberOfPointsValueLabel));
            RaisePropertyChanged(nameof(NumberOfPoints));
        }
    }

    public GazeCalibrationEyeToTrack EyeToTrack
    {
        get { return CurrentUser?.Settings?.GazeCalibrationEyeToTrack ?? Core.EntityModel.UserSettings.DefaultCalibrationEyeToTrack; }
        set
        {
            if (EyeToTrack == value) return;
            if (CurrentUser != null)
            {
                CurrentUser.Settings.GazeCalibrationEyeToTrack = value;
                CurrentUser.Settings.Save(true);
            }

            // The label is derived from EyeToTrack, so it is raised alongside it.
            RaisePropertyChanged(nameof(EyeToTrackValueLabel));
            RaisePropertyChanged(nameof(EyeToTrack));
        }
    }

    public bool Randomize
    {
        get { return CurrentUser?.Settings?.GazeCalibrationRandomize ?? Core.EntityModel.UserSettings.DefaultCalibrationRandomize; }
        set
        {
            // Same pattern as above: skip equal values, write and save only when a user exists.
            if (Randomize == value) return;
            if (CurrentUser != null)
            {
                CurrentUser.Settings.GazeCalibrationRandomize = value;
                CurrentUser.Settings.Save(true);
            }

            RaisePropertyChanged(nameof(Randomize));
        }
    }

    public bool Stepthrough
    {
        get { return CurrentUser?.Settings?.GazeCalibrationStepthrough ?? Core.EntityModel.UserSettings.DefaultCalibrationStepthrough; }
        set
        {
            // Same pattern: an equal value returns early, a change is written and saved only when
            // a user exists.
            if (Stepthrough == value) return;
            if (CurrentUser != null)
            {
                CurrentUser.Settings.GazeCalibrationStepthrough = value;
                CurrentUser.Settings.Save(true);
            }

            RaisePropertyChanged(nameof(Stepthrough));
        }
    }

    public string? Title { get; private set; }

    public string? NumberOfPointsLabel { get; private set; }

    public string? OneLabel { get; private set; }

    public string? FiveLabel { get; private set; }

    public string? NineLabel { get; private set; }

    public string? EyeToTrackLabel { get; private set; }

    public string? BothLabel { get; private set; }

    public string? LeftLabel { get; private set; }

    public string? RightLabel { get; private set; }

    public string? RandomizeLabel { get; private set; }

    public string? RandomizeDescriptionLabel { get; private set; }

    public string? StepthroughLabel { get; private set; }

    public string? StepthroughDescriptionLabel { get; private set; }

    public string? NumberOfPointsValueLabel
    {
        get
        {
            // Converter output is used only if it is a string; for example, a null result falls
            // back to the enum member name from ToString.
            if (NumberOfPointsConverter.Convert(NumberOfPoints, typeof(string), null, null) is not string numberOfPointsValueLabel)
                numberOfPointsValueLabel = NumberOfPoints.ToString();
            return numberOfPointsValueLabel;
        }
    }

    public string? EyeToTrackValueLabel
    {
        get
        {
            if (EyeToTrackConverter.Convert(EyeToTrack, typeof(string), null, null) is not string eyeToTrackValueLabel)
                eyeToTrackValueLabel = EyeToTrack.ToString();
            return eyeToTrackValueLabel;
        }
    }

    /// <summary>
    /// Only the settings binding is released; the editor and sub-editor references stay as they
    /// are.
    /// </summary>
    public void Dispose()
    {
        _userSettingsBinding?.Dispose();
        _userSettingsBinding = null;

        GC.SuppressFinalize(this);
    }

    public IMvxViewModel? SubEditorViewModel
    {
        get { return _subEditorViewModel; }
        set
        {
            if (Equals(_subEditorViewModel, value))
                return;

            _subEditorViewModel = value;
            RaisePropertyChanged(nameof(SubEditorViewModel));
        }
    }

    public Core.DataModel.IPageSetEditor? Editor
    {
        get { return _editor; }
        set
        {
            if (Equals(_editor, value))
                return;

            _editor = value;

            // Every property that reads through CurrentUser is raised again, because each may now
            // resolve to a different user or to the defaults.
            RaisePropertyChanged(nameof(CurrentUser));
            RaisePropertyChanged(nameof(NumberOfPoints));
            RaisePropertyChanged(nameof(NumberOfPointsValueLabel));
            RaisePropertyChanged(nameof(EyeToTrack));
            RaisePropertyChanged(nameof(EyeToTrackValueLabel));
            RaisePropertyChanged(nameof(Randomize));
            RaisePropertyChanged(nameof(Stepthrough));
            RaisePropertyChanged(nameof(Editor));

            // Any sub-editor is moved to the same editor.
            SubEditorViewModel?.TrySetPageSetEditor(value);

            // The old binding is disposed before a new one is made, so at most one settings object
            // is bound at a time.
            _userSettingsBinding?.Dispose();
            _userSettingsBinding = null;

            // The pattern also checks for the concrete UserSettings type that the binding context
            // needs; if it is absent, nothing is bound and the properties show defaults.
            if (_editor?.PageSet?.User?.Settings is Core.EntityModel.UserSettings userSettings)
            {
                _userSettingsBinding = new SimpleOneWayBindingContext<GazeCalibrationSettingsViewModel, Core.EntityModel.UserSettings>(this, userSettings, UserSettingsBindingDescription, true);
            }
        }
    }

    public void Localize()
    {
        NumberOfPointsLabel = Strings.GazeCalibrationNumberOfPoints;
        OneLabel = Strings.GazeCalibrationNumberOfPoints_One;
        FiveLabel = Strings.GazeCalibrationNumberOfPoints_Five;
        NineLabel = Strings.GazeCalibrationNumberOfPoints_Nine;

        EyeToTrackLabel = Strings.GazeCalibrationEyeToTrack;
        BothLabel = Strings.GazeCalibrationEyeToTrack_Both;
        LeftLabel = Strings.GazeCalibrationEyeToTrack_Left;
        RightLabel = Strings.GazeCalibrationEyeToTrack_Right;

        RandomizeLabel = Strings.GazeCalibrationRandomize;
        RandomizeDescriptionLabel = Strings.RandomizeDescription;

        StepthroughLabel = Strings.GazeCalibrationStepthrough;
        StepthroughDescriptionLabel = Strings.StepthroughDescription;

        // With an empty or null key, Title keeps its previous value, which is null on first use.
        if (!string.IsNullOrEmpty(_titleKey))
        {
            Title = Localizer.Instance.Localize(_titleKey!, Strings.Culture);
        }
    }
}
