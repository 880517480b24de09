/*
 * Describes one entry in the button-type picker: a content type with its display name, description
 * and images, plus a command that hands this entry to a callback for showing its description.
 * Equality and hash code use only Value, so two entries for the same content type compare equal.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MvvmCross.Commands;
using Snap.Core.Common;

namespace Snap.Core.ViewModels.Editor.Button
{
    public class ButtonTypeInfo : INotifyPropertyChanged
    {
        public ButtonTypeInfo(ButtonContentType value, string friendlyName, string description, IBritezaImage infoImage, IBritezaImage checkmarkImage, Action<ButtonTypeInfo> onShowInfo)
        {
            Value = value;
            FriendlyName = friendlyName;
            Description = description;
            InfoImage = infoImage;
            CheckmarkImage = checkmarkImage;
            // With a null callback the command does nothing when executed.
            ShowInfoCommand = new MvxCommand(() => onShowInfo?.Invoke(this));
        }
        public ButtonContentType Value { get; }
        public string FriendlyName { get; }
        public string Description { get; }
        public IBritezaImage InfoImage { get; }
        public IMvxCommand ShowInfoCommand { get; }
        public IBritezaImage CheckmarkImage { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        public override bool Equals(object obj)
        {
            if (!(obj is ButtonTypeInfo other))
            {
                return false;
            }
            return Value == other.Value;
        }
        public override int GetHashCode() => Value.GetHashCode();
    }
}
