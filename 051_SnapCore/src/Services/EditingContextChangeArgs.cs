/*
 * Defines the change notifications for the editing context: an abstract base exposing a Type tag,
 * a shared Empty instance, and one subclass per kind of change. Each subclass returns a fixed
 * EditingContextChangeType, so a handler can switch on Type and cast to the matching subclass to
 * read its payload. Payload properties have private setters and are only assigned in constructors,
 * so an instance does not change after it is created.
 */
namespace Snap.Core.Services
{
    using System;

    using Snap.Core.Common;
    using Snap.Core.EntityModel;

    public abstract class EditingContextChangeArgs
    {
        /// <summary>
        /// Shared instance whose Type is Unknown, for passing a change argument when no specific
        /// change applies.
        /// </summary>
        public static readonly EditingContextChangeArgs Empty = new EditingContextChangeEmptyArgs();

        /// <summary>
        /// Each subclass returns exactly one value here, which is how consumers tell the subclasses
        /// apart.
        /// </summary>
        public abstract EditingContextChangeType Type { get; }
    }
    
    public class EditingContextChangeEmptyArgs : EditingContextChangeArgs
    {
        public override EditingContextChangeType Type => EditingContextChangeType.Unknown;
    }


    public class EditingContextModeChangedArgs : EditingContextChangeArgs
    {
        public EditingContextModeChangedArgs(PageSetMode newMode)
        {
            NewMode = newMode;
        }

        public override EditingContextChangeType Type => EditingContextChangeType.Mode;

        public PageSetMode NewMode { get; private set; }
    }

    /// <summary>
    /// Carries no payload; only the Type tag says the button selection changed, so the new
    /// selection is not part of the event.
    /// </summary>
    public class EditingContextSelectionChangedArgs : EditingContextChangeArgs
    {
        public override EditingContextChangeType Type => EditingContextChangeType.ButtonSelection;
    }

    /// <summary>
    /// Reports a settings panel switch; NewPanelMode is an EditorPanelMode, not the PageSetMode
    /// used by the mode change above.
    /// </summary>
    public class EditingContextSettingsPanelChangedArgs : EditingContextChangeArgs
    {
        public EditingContextSettingsPanelChangedArgs(EditorPanelMode newMode)
        {
            NewPanelMode = newMode;
        }

        public override EditingContextChangeType Type => EditingContextChangeType.SettingsPanel;

        public EditorPanelMode NewPanelMode { get; private set; }
    }

    /// <summary>
    /// The button, page, page-set, user and system category classes below share one pattern: the
    /// constructor stores the new category in NewCategory, and only the enum type and the Type tag
    /// differ.
    /// </summary>
    public class EditingContextButtonSettingsCategoryChangedArgs : EditingContextChangeArgs
    {
        public EditingContextButtonSettingsCategoryChangedArgs(ButtonEditorCategory newCategory)
        {
            NewCategory = newCategory;
        }

        public override EditingContextChangeType Type => EditingContextChangeType.ButtonSettingsCategory;

        public ButtonEditorCategory NewCategory { get; private set; }
    }

    public class EditingContextPageSettingsCategoryChangedArgs : EditingContextChangeArgs
    {
        public EditingContextPageSettingsCategoryChangedArgs(PageEditorCategory newCategory)
        {
            NewCategory = newCategory;
        }

        public override EditingContextChangeType Type => EditingContextChangeType.PageSettingsCategory;

        public PageEditorCategory NewCategory { get; private set; }
    }

    public class EditingContextPageSetSettingsCategoryChangedArgs : EditingContextChangeArgs
    {
        public EditingContextPageSetSettingsCategoryChangedArgs(PageSetSettingsCategory newCategory)
        {
            NewCategory = newCategory;
        }

        public override EditingContextChangeType Type => EditingContextChangeType.PageSetSettingsCategory;

        public PageSetSettingsCategory NewCategory { get; private set; }
    }

    public class EditingContextUserSettingsCategoryChangedArgs : EditingContextChangeArgs
    {
        public EditingContextUserSettingsCategoryChangedArgs(UserSettingsCategory newCategory)
        {
            NewCategory = newCategory;
        }

        public override EditingContextChangeType Type => EditingContextChangeType.UserSettingsCategory;
        public UserSettingsCategory NewCategory { get; private set; }
    }

    public class EditingContextSystemSettingsCategoryChangedArgs : EditingContextChangeArgs
    {
        public EditingContextSystemSettingsCategoryChangedArgs(SystemSettingsCategory newCategory)
        {
            NewCategory = newCategory;
        }
        public override EditingContextChangeType Type => EditingContextChangeType.SystemSettingsCategory;
        public SystemSettingsCategory NewCategory { get; private set; }
    }
}
