using System;
using Snap.Core.Common;
using Snap.Core.EntityModel;

namespace Snap.Core.Services.Impl;

/// <summary>
/// Base class for offscreen button handler
/// </summary>
public abstract class OffscreenButtonHandler : IOffscreenButtonHandler
{
    /// <summary>
    /// One-way binding that copies the user's PageSet into this handler's private PageSet, so
    /// overrides always get the current user's page set.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<OffscreenButtonHandler, IUser> UserBindingDescription =
        new()
        {
            {s => s.PageSet, u => u.PageSet}
        };

    private IUser _user;
    private SimpleOneWayBindingContext<OffscreenButtonHandler, IUser> _userBindingContext;

    /// <summary>
    /// Initializes a new instance of the <see cref="OffscreenButtonHandler"/> class.
    /// </summary>
    protected OffscreenButtonHandler()
    {
    }

    private PageSet PageSet { get; set; }

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
        // This is the standard dispose pattern: finalization is suppressed in case a derived type
        // adds a finalizer.
        GC.SuppressFinalize(this);
    }

    /// <inheritdoc />
    public IUser User
    {
        get => _user;
        set
        {
            // Release the old user's binding first, so that user's PageSet changes stop reaching
            // this handler after a switch.
            _userBindingContext?.Dispose();
            _userBindingContext = null;
            _user = value;

            // A null user creates no binding, and nothing here clears PageSet.
            if (_user != null)
                _userBindingContext = new SimpleOneWayBindingContext<OffscreenButtonHandler, IUser>(this, _user,
                    UserBindingDescription, true);
        }
    }

    /// <inheritdoc />
    public void HandleAccessibleEvent(OffscreenButton button)
    {
        // PageSet is null until a user has been bound, so overrides must accept a null page set.
        OnAccessibleOffscreenButton(PageSet, button);
    }

    /// <inheritdoc />
    public bool IsButtonEnabled(OffscreenButton button)
    {
        return OnIsButtonEnabled(PageSet, button);
    }

    /// <inheritdoc />
    public bool IsPauseAccessible(OffscreenButton button)
    {
        return OnIsButtonPauseAccessible(PageSet, button);
    }

    /// <inheritdoc />
    public bool PlaySelectionFeedbackSound(OffscreenButton button)
    {
        return OnPlaySelectionFeedbackSound(PageSet, button);
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Nulling the context makes a second Dispose call, or a later User assignment, skip
            // the released binding.
            _userBindingContext?.Dispose();
            _userBindingContext = null;
        }
    }

    /// <summary>
    /// Called when an offscreen button has been accessed to perform a command
    /// </summary>
    /// <param name="pageset">The pageset</param>
    /// <param name="button">The button</param>
    protected abstract void OnAccessibleOffscreenButton(PageSet pageset, OffscreenButton button);

    /// <summary>
    /// Called to determine if an offscreen button is enabled
    /// </summary>
    /// <param name="pageset">The pageset</param>
    /// <param name="button">The button</param>
    protected abstract bool OnIsButtonEnabled(PageSet pageset, OffscreenButton button);

    /// <summary>
    /// Called when an offscreen button determines if pauses (stay & dwell) are enabled
    /// </summary>
    /// <param name="pageset">The pageset</param>
    /// <param name="button">The button</param>
    protected abstract bool OnIsButtonPauseAccessible(PageSet pageset, OffscreenButton button);

    /// <summary>
    /// Called when an offscreen button is selected to determine if a tab selection sound should be played
    /// </summary>
    /// <param name="pageset">The pageset</param>
    /// <param name="button">The button</param>
    protected abstract bool OnPlaySelectionFeedbackSound(PageSet pageset, OffscreenButton button);
}
