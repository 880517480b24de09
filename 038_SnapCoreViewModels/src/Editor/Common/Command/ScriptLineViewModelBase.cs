/*
 * Row models for a list of script parameters. They share a base that holds the line type and
 * whether the row may be reordered. A title row reads and writes its text through the parent
 * ScriptParametersViewModel, and a script-line row holds button data and an edit image.
 */
using System;
using System.ComponentModel;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.Commands;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
	public abstract class BaseScriptParameterLine
	{
		protected BaseScriptParameterLine(LineType type)
		{
			Type = type;
		}

		public LineType Type { get; }

		/// <summary>
		/// True by default; the title row overrides this to false so it stays in place.
		/// </summary>
		public virtual bool CanReorder => true;
	}
	
	public class TitleLineItem : BaseScriptParameterLine, INotifyPropertyChanged
	{
		private readonly ScriptParametersViewModel _parentViewModel;
		
		public TitleLineItem(ScriptParametersViewModel parentViewModel) : base(LineType.Title)
		{
			_parentViewModel = parentViewModel;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Read live from the parent; this row raises no change for it.
		/// </summary>
		public string TitleText => _parentViewModel.TitleText;

		public string TitleValueText
		{
			get => _parentViewModel.TitleValueText;
			set
			{
				// Compares with the parent's current value, so setting the same text raises no
				// event.
				if (string.Equals(TitleValueText, value, StringComparison.Ordinal))
					return;
				_parentViewModel.TitleValueText = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(TitleValueText)));
			}
		}

		public override bool CanReorder => false;

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChanged?.Invoke(this, eventArgs);
		}
	}
	
	public class ScriptLineItem : BaseScriptParameterLine
	{
		/// <summary>
		/// Keeps the data and image as passed, with no copy.
		/// </summary>
		public ScriptLineItem(BehaviorSupportButtonData lineData, IBritezaImage editImage) : base(LineType.ScriptLine)
		{
			LineData = lineData;
			EditImage = editImage;
		}
		
		public BehaviorSupportButtonData LineData { get; }
		
		public IBritezaImage EditImage { get; }
	}
}
