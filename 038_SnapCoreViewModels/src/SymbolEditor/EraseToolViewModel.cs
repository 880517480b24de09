/*
 * Backs the erase tool panel with three things: a command that clears the whole canvas through the
 * editor, the image for that button, and a nested brush size view model that shares the same
 * editor.
 */
namespace Snap.Core.ViewModels.SymbolEditor;

using System.ComponentModel;
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.SymbolEditor;
using Snap.Core.SymbolEditor.Models.Tools;
using Snap.Core.ViewModels.Common;

public class EraseToolViewModel: SnapViewModelBase
{
    private const string _clearCanvasButtonImageKey = "symbol_editor_clear.emf";
    private readonly Editor _editor;
    /// <summary>
    /// Resolved from the container when the instance is created, before the constructor body uses
    /// it to load the button image.
    /// </summary>
    private readonly IResourceService _resourceService = CoreIoc.Provider.Resolve<IResourceService>();

    public EraseToolViewModel(Editor editor)
    {
        _editor = editor;

        ClearCanvasCommand = new BritezaCommand(DeleteAll);
        ClearCanvasImage = _resourceService.GetImage(_clearCanvasButtonImageKey);
        
        // Shares this editor, so brush size changes reach the same erase tool whose cursor radius
        // the sizes are based on.
        BrushSizeViewModel = new BrushSizeViewModel(_editor);
    }
    
    public IBritezaImage ClearCanvasImage
    {
        get;
        private set
        {
            if (Equals(field, value))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }
    
    public BritezaCommand ClearCanvasCommand
    {
        get;
        private set
        {
            if (Equals(field, value))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }
    
    public BrushSizeViewModel BrushSizeViewModel
    {
        get;
        private set
        {
            if (Equals(field, value))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }
    
    /// <summary>
    /// Clears the canvas by delegating to the editor, with no confirmation step here.
    /// </summary>
    private void DeleteAll()
    {
        _editor.DeleteAll();
    }
}
