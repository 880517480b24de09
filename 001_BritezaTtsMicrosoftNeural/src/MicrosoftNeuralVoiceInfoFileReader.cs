/*
 * Reads a voice metadata XML file. Every Attribute element anywhere in it gives a name and value,
 * and only non-empty pairs whose name is on a fixed, case-sensitive list are kept. When a name
 * repeats, the later value replaces the earlier one. The work is synchronous and returned as a
 * completed task. The DTD is ignored and no resolver is set, so no external content is fetched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace Briteza.Tts.MicrosoftNeural;

public class MicrosoftNeuralVoiceInfoFileReader : IMicrosoftNeuralVoiceInfoFileReader
{
    private static readonly HashSet<string> _publicProperties =
    [
        "Age", "Gender", "Name", "Vendor", "Version", "VoiceType"
    ];

    public Task<Dictionary<string, string?>> ReadVoiceMetadataAsync(string filePath)
    {
        using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

        var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
        using var xmlReader = XmlReader.Create(fileStream, readerSettings);

        var document = XDocument.Load(xmlReader, LoadOptions.None);

        var result = new Dictionary<string, string?>();

        foreach (var element in document.Descendants("Attribute"))
        {
            var key = element.Attribute("name")?.Value;
            var value = element.Attribute("value")?.Value;

            if (key is { Length: > 0 } && value is { Length: > 0 } && _publicProperties.Contains(key!))
            {
                result[key!] = value;
            }
        }

        return Task.FromResult(result);
    }
}
