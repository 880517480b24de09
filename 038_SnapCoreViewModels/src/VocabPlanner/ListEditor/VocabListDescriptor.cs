/*
 * Describes a source of a vocab list that can build a VocabList on demand. The abstract base keeps
 * a notifying Name and Description and loads a check image and an info image through
 * IResourceService when it is constructed. One subclass wraps an existing VocabList and hands out
 * deep copies. The other reads words from a stream factory, one word per line, and names the list
 * after the file.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using System;
using System.IO;
using System.Linq;

namespace Snap.Core.ViewModels.VocabPlanner.ListEditor
{
    public abstract class VocabListDescriptor : SnapViewModelBase
    {
        private string _name;
        private string _description;

        /// <summary>
        /// Each call builds a new list. Both subclasses shown here return null when they have no
        /// source.
        /// </summary>
        public abstract VocabList FactoryVocabList();

        protected VocabListDescriptor()
        {
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            // The images are loaded once per descriptor, so each list row gets its own image
            // instances.
            CheckImage = resourceService
                .GetImage("checkmark_black_padding.emf")
                .TryColorize(new BritezaColor(0xFF202E39), BritezaColors.Teal);
            InfoImage = resourceService.GetImage("info.emf");
        }


        public string Name
        {
            get { return _name; }
            protected set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public string Description
        {
            get { return _description; }
            protected set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }


        public IBritezaImage CheckImage { get; }

        public IBritezaImage InfoImage { get; }
    }

    public class VocabListEntityDescriptor : VocabListDescriptor
    {
        private readonly VocabList _vocabList;

        public VocabListEntityDescriptor(VocabList vocabList)
        {
            _vocabList = vocabList;
            // A null vocabList leaves Name null, and FactoryVocabList then also returns null.
            Name = _vocabList?.Name;
        }

        public override VocabList FactoryVocabList()
        {
            // A deep copy lets the caller edit the returned list without changing the wrapped one.
            return _vocabList?.DeepCopy();
        }
    }

    public class VocabListFileDescriptor : VocabListDescriptor
    {
        private readonly PageSet _pageSet;
        private readonly Func<Stream> _vocabListFileStreamProvider;

        public VocabListFileDescriptor(PageSet pageSet, string filePath, Func<Stream> vocabListFileStreamProvider)
        {
            _pageSet = pageSet;
            _vocabListFileStreamProvider = vocabListFileStreamProvider;

            if (!string.IsNullOrWhiteSpace(filePath))
            {
                // For example, a path ending in "lists/animals.txt" gives the Name "animals". A
                // null or blank path leaves Name null.
                Name = Path.GetFileNameWithoutExtension(filePath);
            }
        }

        public override VocabList FactoryVocabList()
        {
            if (_vocabListFileStreamProvider == null)
            {
                return null;
            }

            // Each call asks the provider for a fresh stream, and the using block disposes the
            // reader when the words have been read.
            using (var sr = new StreamReader(_vocabListFileStreamProvider()))
            {
                // Splitting on '\n' and then trimming also removes the '\r' of CRLF endings:
                // "cat\r\ndog\r\n" yields ["cat", "dog"]. A line that is empty after trimming is
                // dropped.
                var words = sr.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
                // The file-derived Name becomes the new list's name, and the PageSet from the
                // import dialog is passed through.
                return EntityModel.VocabList.Factory(_pageSet, Name, words, false);
            }
        }
    }
}
