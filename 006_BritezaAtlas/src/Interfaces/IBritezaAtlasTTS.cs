/*
 * Speaks a text string and takes an Action named finished.
 */
using System;

namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasTTS
	{
		void SpeakText(string text, Action finished);
	}
}
