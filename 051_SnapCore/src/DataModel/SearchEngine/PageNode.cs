/*
 * A page id paired with the button links found on that page; AddButtonLink accepts only links
 * whose button reference names this same page and throws ArgumentException for any other.
 */
using System;
using System.Collections.Generic;

namespace Snap.Core.DataModel.SearchEngine;

public struct PageNode
{
    private readonly List<ButtonLink> _buttonLinks;

    public PageNode(
        int pageId,
        IEnumerable<ButtonLink> buttonLinks = null)
    {
        PageId = pageId;
        // The given links are copied into a new list, or the list starts empty when none are
        // given, so later additions never alter the caller's sequence.
        _buttonLinks = buttonLinks == null ?
            new List<ButtonLink>(0) :
            new List<ButtonLink>(buttonLinks);
    }

    public readonly int PageId { get; }

    public IEnumerable<ButtonLink> ButtonLinks => _buttonLinks;

    public void AddButtonLink(ButtonLink buttonLink)
    {
        if (buttonLink.ButtonReference.PageId != PageId)
        {
            throw new ArgumentException("A PageNode cannot contain ButtonLinks which exist on a different Page.");
        }

        _buttonLinks.Add(buttonLink);
    }
}
