using System.ComponentModel;
using System.Runtime.CompilerServices;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
  public class WhitelistApplicationItem : Snap.Core.Locale.ILocalizable, System.ComponentModel.INotifyPropertyChanged
  {
        private string _name;
        private Snap.Core.Common.IBritezaImage _icon;
        private bool _selected;
        [System.NonSerialized]
        private System.ComponentModel.PropertyChangedEventHandler _propertyChanged;

        public WhitelistApplicationItem(Snap.Core.Common.WhitelistApplication application, Snap.Core.Common.IBritezaImage checkmarkImage)
        {
            this.Application = application;
            this.CheckmarkImage = checkmarkImage;
            this.Localize();
        }

        public Snap.Core.Common.WhitelistApplication Application { get; }

        public string Name
        {
          get
          {
            return this._name;
          }
          private set
          {
            if (string.Equals(this._name, value, System.StringComparison.Ordinal))
              return;
            this._name = value;
            this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(Name)));
            return;
          }
        }

        public Snap.Core.Common.IBritezaImage Icon
        {
          get
          {
            return this._icon;
          }
          private set
          {
            if (object.Equals(this._icon, value))
              return;
            this._icon = value;
            this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(Icon)));
            return;
          }
        }

        public Snap.Core.Common.IBritezaImage CheckmarkImage { get; }

        public bool Selected
        {
          get
          {
            return this._selected;
          }
          set
          {
            if (this._selected == value)
              return;
            this._selected = value;
            this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(Selected)));
            return;
          }
        }

        public void Localize()
        {
          this.Icon = Snap.Core.Common.LaunchableWhitelistApplication.GetIcon(this.Application);
          this.Name = Snap.Core.Common.LaunchableWhitelistApplication.GetFriendlyName(this.Application);
        }

    [System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
    {
      add
      {
        System.ComponentModel.PropertyChangedEventHandler current = this._propertyChanged;
        System.ComponentModel.PropertyChangedEventHandler previous;
        do
        {
          previous = current;
          current = System.Threading.Interlocked.CompareExchange<System.ComponentModel.PropertyChangedEventHandler>(ref this._propertyChanged, (System.ComponentModel.PropertyChangedEventHandler) System.Delegate.Combine(previous, value), previous);
        }
        while (current != previous);
      }
      remove
      {
        System.ComponentModel.PropertyChangedEventHandler current = this._propertyChanged;
        System.ComponentModel.PropertyChangedEventHandler previous;
        do
        {
          previous = current;
          current = System.Threading.Interlocked.CompareExchange<System.ComponentModel.PropertyChangedEventHandler>(ref this._propertyChanged, (System.ComponentModel.PropertyChangedEventHandler) System.Delegate.Remove(previous, value), previous);
        }
        while (current != previous);
      }
    }

    [System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
    {
      System.ComponentModel.PropertyChangedEventHandler propertyChanged = this._propertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, eventArgs);
    }
  }
}
