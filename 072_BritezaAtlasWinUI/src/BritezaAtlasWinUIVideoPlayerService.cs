/*
 * Adapts the base video player service to WinUI by creating BritezaAtlasWinUIVideoPlayer instances
 * and moving them on and off Canvas owners. Each override checks its argument types, throws
 * ArgumentException on a mismatch, then hands off to the player's own PrepareForForeground or
 * PrepareForBackground.
 */
using System;
using Microsoft.UI.Xaml.Controls;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Types;

namespace Briteza.Atlas.WinUI;

/// <summary>
/// Provides a video player service
/// </summary>
public class BritezaAtlasWinUIVideoPlayerService : BritezaAtlasVideoPlayerService
{
    /// <inheritdoc />
    protected override IBritezaAtlasVideoPlayer FactoryVideoPlayer(object owner, Action? disposingAction)
    {
        if (owner is not Canvas canvasOwner)
        {
            throw new ArgumentException("owner must be of type Canvas");
        }
        var player = new BritezaAtlasWinUIVideoPlayer(disposingAction);
        // A new player is attached to the canvas right away, so it shows without a separate
        // foreground call.
        player.PrepareForForeground(canvasOwner);
        return player;
    }

    /// <inheritdoc />
    protected override void PreparePlayerForForeground(IBritezaAtlasVideoPlayer player, object owner)
    {
        if (player is not BritezaAtlasWinUIVideoPlayer playerBase)
        {
            throw new ArgumentException("player must be of type BritezaAtlasWinUIVideoPlayer");
        }
        if (owner is not Canvas canvasOwner)
        {
            throw new ArgumentException("owner must be of type Canvas");
        }
        playerBase.PrepareForForeground(canvasOwner);
    }

    /// <inheritdoc />
    protected override void PreparePlayerForBackground(IBritezaAtlasVideoPlayer player)
    {
        if (player is not BritezaAtlasWinUIVideoPlayer playerBase)
        {
            throw new ArgumentException("player must be of type BritezaAtlasWinUIVideoPlayer");
        }
        // Pauses the player if it is playing and detaches its element, and remembers that it was
        // playing so the next foreground call resumes it.
        playerBase.PrepareForBackground();
        return;
    }
}
