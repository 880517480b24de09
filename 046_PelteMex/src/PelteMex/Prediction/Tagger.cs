/*
 * Assigns class tags to a short word history and uses the tagging to predict classes and words.
 * AssignTags trims the history with SetUsableDepth and sizes the tracking arrays. It then either
 * scores every combination of candidate classes, counted as a mixed-radix odometer in
 * _classBubbles, or picks one path by Viterbi, keeping scores in _tagBest and summed tables in
 * _fullProbabilities for the shallowest positions. GenerateClassList and GetMostLikelyTag read
 * those results back through SetPermutation, so they depend on the arrays and _depth left by the
 * last AssignTags call. ConvertClasses and GetProbability turn a class distribution into word
 * scores through paired class and word piles like those GeneratePWGConditionals builds, passing
 * _matchCounts and _probabilityTotal between them.
 */
using System;

namespace PelteMex.Prediction
{
    public class Tagger
    {
        public const int FullDepthHardLimit = 20;
        public const double LogOffset = 10000.0;
        /// <summary>
        /// Combinations whose share falls below this are not used as contexts by GenerateClassList
        /// or GetMostLikelyTag.
        /// </summary>
        public const double PredictionThreshold = .001;
        /// <summary>
        /// Arc or class probabilities at or below ProbabilityThreshold are scored as
        /// LogProbabilityThreshold, which is close to the natural log of 1e-7, so a missing n-gram
        /// lowers a path's score without taking the log of zero.
        /// </summary>
        public const double ProbabilityThreshold = 1e-7;
        public const double LogProbabilityThreshold = -16.118;
        /// <summary>
        /// In ConvertClasses, class piles with fewer words than this are scanned from their first
        /// node; larger ones jump to the first word of the prefix range.
        /// </summary>
        public const int ClassSearchThreshold = 20;
        /// <summary>
        /// Floor returned by GenerateClassFactor, and the starting value of its sum, so a factor is
        /// never 0.
        /// </summary>
        public const double FactorMinimum = 1e-5;
        /// <summary>
        /// Capacity of _tagBest, and the largest candidate-class list a position may have before
        /// the first-order forward-backward and Viterbi passes give up.
        /// </summary>
        public const int OverlapLimit = 500;
        public const int FullClassLimit = 50;



        public Lexicon ClassLexicon { get; set; }
        public Lexicon WordLexicon { get; set; }
        public int DepthNeeded { get; set; }
        public int DepthLimit { get; set; }
        public bool UseFull { get; set; }
        public int Order { get; set; }
        public bool UseViterbi { get; set; }
        public bool UseBlending { get; set; }
        public bool IsActive { get; set; }
        public bool IsValid { get; set; }
        public bool UseTagger { get; set; }
        public bool UseCorrections { get; set; }
        public bool IsClassPredictionValid { get { return _isClassPredictionValid; } set { _isClassPredictionValid = value; } }
        public double ProbabilityTotal { get { return _probabilityTotal; } set { _probabilityTotal = value; } }
        public double GateThreshold { get { return _gateThreshold; } set { _gateThreshold = value; } }
        public double Threshold { get { return _threshold; } set { _threshold = value; } }


        /// <summary>
        /// Holds permutation indices, not class IDs, inserted with LogOffset-shifted log scores;
        /// SetPermutation decodes an ID back into _classBubbles.
        /// </summary>
        protected Best                  _tagBest;
        protected bool                  _isClassPredictionValid;
        protected double                _threshold;
        protected double                _gateThreshold;
        protected double                _probabilityTotal;
        protected int                   _depth;
        protected int                   _fullDepth;
        /// <summary>
        /// Together with _fullCountLimit, bounds which positions get exhaustive joint tables in
        /// InitializeTrackingArrays: fewer than 5 positions deep and fewer than 100 combinations.
        /// </summary>
        protected int                   _fullDepthLimit = 5;
        protected int                   _fullCountLimit = 100;
        /// <summary>
        /// Product of the candidate-class counts over the usable depth, i.e. how many combinations
        /// AssignTags enumerates; SetPermutation divides it down digit by digit, so it has to equal
        /// the product of _classCounts.
        /// </summary>
        protected int                   _permutationCount = 1;
        /// <summary>
        /// Cap on _permutationCount when Viterbi is off; SetUsableDepth shortens the history rather
        /// than exceed it.
        /// </summary>
        protected int                   _permutationLimit = 50000;
        /// <summary>
        /// _fullProbabilities[i] has one slot per combination of classes at positions 0..i, indexed
        /// like the low i + 1 digits of a permutation index; _fullProbabilitySums[i] is the total
        /// added to that row.
        /// </summary>
        protected double[][]            _fullProbabilities;
        protected double[]              _fullProbabilitySums;
        protected TaggerBiasType        _initialBiasType = TaggerBiasType.PWGLinear;
        protected TaggerBiasType        _normalBiasType = TaggerBiasType.PWGLinear;
        /// <summary>
        /// Radix of each digit: the number of candidate classes for the word at that position.
        /// </summary>
        protected int[]                 _classCounts;
        /// <summary>
        /// Current digit per position; index 0 is the least significant and changes fastest.
        /// </summary>
        protected int[]                 _classBubbles;
        /// <summary>
        /// Prefix products of _classCounts: counts 2, 3, 4 give 2, 6, 24, so _runningCounts[i - 1]
        /// is the place value of digit i.
        /// </summary>
        protected int[]                 _runningCounts;
        /// <summary>
        /// The candidate-class pile of each word position, copied from the word's ConditionalPile.
        /// </summary>
        protected ListPile[]            _conditionalPiles;
        /// <summary>
        /// The current combination laid out oldest position first, with one extra slot holding the
        /// null that ends the chain.
        /// </summary>
        protected LexItem[]             _classItems;
        protected LexItem[]             _wordItems;
        /// <summary>
        /// Per class ID, the hits of that class's words that pass the current prefix and validator;
        /// filled by ConvertClasses when corrections are on and read by GetProbability.
        /// </summary>
        protected int[]                 _matchCounts;


        /// <summary>
        /// Starts with a _tagBest of OverlapLimit entries, three needed positions, order 3, a depth
        /// limit of 20, and full tables and blending on.
        /// </summary>
        public Tagger()
        {
            _tagBest = new Best(OverlapLimit);
            DepthNeeded = 3;
            Order = 3;
            DepthLimit = 20;
            UseFull = true;
            IsActive = true;
            UseBlending = true;
        }

        /// <summary>
        /// Drops the scored permutations and the full tables; the other tracking arrays and _depth
        /// stay as AssignTags left them.
        /// </summary>
        public void Reset()
        {
            _tagBest.Reset();
            _fullProbabilities = null;
            _fullProbabilitySums = null;
        }


        /// <summary>
        /// Adds next-class predictions to model.FinalBest. For each tag combination of the
        /// positions that a context of model.Depth covers, it looks up the class pile reached from
        /// that class sequence and lets the pile add its list, weighted by the combination's share.
        /// Returns the longest list any pile produced, or 0 when the context is deeper than the
        /// tagged history.
        /// </summary>
        public int GenerateClassList(SingleModel model, bool getMatchHitCount)
        {
            bool isFullPrediction;
            int iPermutation;
            int permutationCount;
            double probability;
            ListNode node;
            ListPile pile;
            int n;
            int listCount;
            int maxPredictionCount = 0;
            LexItem[] items = new LexItem[DepthLimit];

            if (model.Depth > _depth + 1)
            {
                // We don't have sufficient context to make the prediction
                return 0;
            }

            // Assign the tagger's top N results to the best object
            Best best = model.FinalBest;

            // The tag depth and the list depth will often be off by one (because I have a thing about
            // having iListDepth - 1 elements in iClassItems).
            n = model.Depth - 2;
            // With model.Depth 3, n is 1, so the context is the classes at positions 0 and 1. When
            // those positions have full tables, their summed shares are used; otherwise the
            // whole-history permutations in _tagBest are used, and several of them may carry the
            // same pair of classes.
            if (n < _fullDepth)
            {
                isFullPrediction = true;
                permutationCount = _runningCounts[n];
            }
            else
            {
                isFullPrediction = false;
                permutationCount = _tagBest.EntryCount;
            }

            for (iPermutation = 0; iPermutation < permutationCount; iPermutation++)
            {
                if (isFullPrediction == true)
                {
                    SetPermutation(iPermutation);
                    probability = _fullProbabilities[n][iPermutation] / _fullProbabilitySums[n];
                }
                else
                {
                    SetPermutation(_tagBest.EntryList[iPermutation].ID);
                    probability = _tagBest.EntryList[iPermutation].Probability;
                }

                // Full-table rows are ordered by permutation index, not by share, so a low entry
                // is only skipped; in the _tagBest list the loop ends at the first low entry and
                // reads nothing after it.
                if (probability < PredictionThreshold)
                {
                    if (isFullPrediction == true)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }

                // Fills items oldest first: position n goes to items[0] and position 0 to
                // items[n], and the null at items[n + 1] marks the end of the context passed to
                // GetPile.
                for (int i = 0; i < (n + 1); i++)
                {
                    node = _conditionalPiles[i].GetNodeAt(_classBubbles[i]);
                    items[n - i] = node.Item;
                }

                items[n + 1] = null;
                pile = ClassLexicon.GetPile(items);

                if (pile != null)
                {
                    listCount = pile.GenerateSimpleList(best, getMatchHitCount, probability, true);
                    if (listCount > maxPredictionCount)
                    {
                        maxPredictionCount = listCount;
                    }
                }
            }

            return maxPredictionCount;
        }


        /// <summary>
        /// Weights a word by how well its classes agree with the current tagging: 1.0 when there is
        /// nothing to compare, and FactorMinimum when the word has no class pile. Gate returns 1.0
        /// as soon as one of the word's classes scores above _gateThreshold in _tagBest, and
        /// FactorMinimum otherwise. The other types add up each class's _tagBest value on top of
        /// FactorMinimum, times the pile's probability for that class when useModified is set.
        /// Example: values 0.4 and 0.1 with pile probabilities 0.5 each give 1e-5 + 0.2 + 0.05 =
        /// 0.25001.
        /// </summary>
        public double GenerateClassFactor(LexItem wordItem, TaggerFactorType factorType, bool 
            useModified)
        {
            if (_tagBest.EntryCount == 0)
            {
                return 1.0;
            }
            if (factorType == TaggerFactorType.None)
            {
                return 1.0;
            }

            ListPile pile = wordItem.ConditionalPile;
            if (pile == null)
            {
                return FactorMinimum;
            }

            double probability;
            double factor = FactorMinimum;

            foreach (ListNode node in pile)
            {

                if (factorType == TaggerFactorType.Gate)
                {
                    if (_tagBest.GetProbability(node.ID) > _gateThreshold)
                    {
                        return 1.0;
                    }
                    continue;
                }

                if (useModified == true)
                {
                    probability = pile.GetProbability(node);
                    factor += _tagBest.GetProbability(node.ID) * probability;
                }
                else
                {
                    factor += _tagBest.GetProbability(node.ID);
                }
            }

            // Gate reaches this only when no class passed the threshold, so the word gets the
            // floor.
            if (factorType == TaggerFactorType.Gate)
            {
                factor = FactorMinimum;
            }

            return factor;
        }


        /// <summary>
        /// Scores one word as a sum over the classes in its pile: the class's value in classBest
        /// times the word's share of that class. The share is node.HitCount over the class's total
        /// hits, or over _matchCounts when corrections apply. Example: a class valued 0.5 in which
        /// the word has 3 of 12 hits adds 0.125.
        /// </summary>
        public double GetProbability(LexItem wordItem, Best classBest, string prefix, 
            Validator validator)
        {
            double probability = 0;
            double normalizer = 0;
            ListPile pile;
            bool useCorrections = UseCorrections;


            pile = wordItem.ConditionalPile;
            if (pile == null) return 0;

            // A prefix or validator narrows the word set, so ConvertClasses runs first to refresh
            // _matchCounts or _probabilityTotal for this classBest; with neither, corrections are
            // switched off and the raw shares are used.
            if ((prefix != null && prefix.Length > 0) || validator != null)
            {
                if (classBest == null)
                {
                    throw new Exception("Can't handle validation without a best object");
                }
                ConvertClasses(null, classBest, prefix, validator);
            }
			else useCorrections = false;
            
            foreach (ListNode node in pile)
            {
				if (useCorrections == true)
				{
					// A class with no matching words adds nothing, instead of dividing by zero.
					if (_matchCounts[node.ID] > 0)
					{
						normalizer = (double)node.HitCount / (double)_matchCounts[node.ID];
					}
					else
					{
						normalizer = 0;
					}
				}
				else
				{
					normalizer = (double)node.HitCount / (double)(ClassLexicon.GetItem(node.ID).HitCount);
				}
				
               probability += classBest.GetProbability(node.ID) * normalizer;
            }

			// Without corrections, the word's score is divided by the mass ConvertClasses found
			// for all words that pass the prefix and validator, so those words share the class
			// mass between them.
			if (useCorrections == false)
			{
				if ((prefix != null && prefix.Length > 0) || validator != null)
				{
					probability /= _probabilityTotal;
				}
			}

            return probability;
        }


        /// <summary>
        /// Turns the class distribution in classBest into word scores in wordBest, limited to words
        /// in the prefix's ID range that the validator accepts. Classes are taken in entry order,
        /// and each word is scored once, with its full marginal over all of its classes, when it is
        /// first reached. It also leaves per-class match counts in _matchCounts (with corrections)
        /// or the total scored mass in _probabilityTotal for GetProbability. Every class's Data
        /// must be 0 on entry, since a set flag hides words.
        /// </summary>
        public void ConvertClasses(Best wordBest, Best classBest, string prefix, Validator validator)
        {
            bool isFinished = false;
            bool isPileFinished = false;
            bool isLastRun;
            bool isMarkable;
            bool hasPrefix;
            bool useCorrections;
            int wordID;
            int classID;
            int classID2;
            int lowestIndex;
            int highestIndex;
            int firstIndex;
            int lastIndex;
            double probability;
            double temp;
            double score;
            double validatorScore = 0;
            LexItem classItem, wordItem;
            LexItem classItem2 = null;
            ListNode node, node2;
            ListPile wordPile, classPile;


            // Indexed by class ID, so it is sized by ClassLexicon.ItemCount; it is only ever
            // grown.
            if (_matchCounts == null || _matchCounts.Length < ClassLexicon.ItemCount)
            {
                _matchCounts = new int[ClassLexicon.ItemCount];
            }
            

            if (wordBest != null)
            {
                wordBest.Reset();
            }

            if (classBest.EntryCount == 0)
            {
                return;
            }

            // Invalidating the word list may not have any net effect on the current state of affairs,
            // but we'll get rid of anything we don't want in the list
            if (prefix == null || prefix.Length == 0)
            {
                // With no prefix, the range is the whole word lexicon from ItemOffset up to, but
                // not including, ItemCount.
                hasPrefix = false;
                lowestIndex = WordLexicon.ItemOffset;
                highestIndex = WordLexicon.ItemCount;
            }
            else {
                hasPrefix = true;
                WordLexicon.GetExtremes(prefix, out lowestIndex, out highestIndex);
                // An empty range at or past the end of the lexicon ends the call; an empty range
                // inside it goes on and simply matches no word.
                if (lowestIndex == highestIndex)
                {
                    if (lowestIndex >= WordLexicon.ItemCount)
                    {
                        return;
                    }
                }
            }

            // Corrections apply only when something narrows the word set; they replace each
            // class's total hits with the hits of its matching words.
            if (hasPrefix == true || validator != null)
			{
				useCorrections = UseCorrections;
			}
			else
			{
				useCorrections = false;
			}

			if (useCorrections == true)
			{
				for (int index = ClassLexicon.ItemOffset; index < ClassLexicon.ItemCount; index++)
				{
					// Clear out anything we might find
					_matchCounts[index] = 0;
				}

				// Only classes in classBest get a count; the others keep the 0 from the clearing
				// loop, so words score nothing through them.
				for (int entryIndex = 0; entryIndex < classBest.EntryCount; entryIndex++)
				{
					classID = classBest.EntryList[entryIndex].ID;
					classItem = ClassLexicon.GetItem(classID);
					classPile = classItem.ConditionalPile;
					if (classPile != null)
					{
						_matchCounts[classID] = classPile.GetHitCount(lowestIndex, highestIndex, validator, true);
					}
				}

				// GetProbability passes no wordBest and needs only these counts.
				if (wordBest == null)
				{
					return;
				}
			}
			else if (wordBest == null && hasPrefix == false && validator == null)
			{
				// Nothing to confirm, so the class probabilities stand as they are
				_probabilityTotal = 1;
				return;
			}

            // score tracks the class mass not yet processed, starting at 1: after classes worth
            // 0.6 and 0.3 it is 0.1, and once wordBest would not accept that much, the remaining
            // classes are skipped.
            score = 1.0;
            _probabilityTotal = 0;
            isFinished = false;
            for (int entryIndex = 0; entryIndex < classBest.EntryCount && isFinished == false; entryIndex++)
            {
                BestEntry entry = classBest.EntryList[entryIndex];

                // The probability values of the best object--if it's something other
                // than a probability--don't work with our convergence issues.  We do
                // need to track the unknown amount that's left over.
                probability  = entry.Probability;
                classID = entry.ID;

                classItem = ClassLexicon.GetItem(classID);
                classPile = classItem.ConditionalPile;

                // The invariant part is the same for any word in the pile, so we can
                // keep track of how much we have left.  Subtract it now, so we can 
                // do a partial bail out.
                score -= probability;

                isMarkable = true;
                isLastRun = false;

				// A pile of at least ClassSearchThreshold words, with a prefix range that does not
				// start at 0, starts at GetMinNodeIndex for the first word in range instead of at
				// node 0.
				if (isLastRun == true || hasPrefix == false || classPile.NodeCount < ClassSearchThreshold || lowestIndex == 0)
				{
					firstIndex = 0;
				}
				else
				{
					firstIndex = classPile.GetMinNodeIndex(WordLexicon.ItemList[lowestIndex]);
				}

                lastIndex = classPile.NodeCount;
                isPileFinished = false;
                // We may wish to offset the first index, therefore
                for (int i = firstIndex; i < lastIndex && isPileFinished == false; i++)
                {
                    node = classPile.GetNodeAt(i);
                    wordItem = node.Item;
                    wordID = node.ID;

                    // Words below the range are skipped, and the first word at or past
                    // highestIndex ends this pile, which treats pile nodes as ordered by word ID.
                    if (hasPrefix == true)
                    {
                        if (wordID < lowestIndex)
                        {
                            continue;
                        }
                        if (wordID >= highestIndex)
                        {
							if (isLastRun == true)
							{
								continue;
							}
                            isPileFinished = true;
                            continue;
                        }
                    }
                    // IDs below ItemOffset are not regular word items and are not scored.
                    if (wordID < WordLexicon.ItemOffset)
                    {
                        // This occurs at the very beginning
                        continue;
                    }

                    if (validator != null)
                    {
                        if (validator.IsValid(wordItem, ref validatorScore) == false)
                        {
                            continue;
                        }
                    }

                    // Every word listed in a class pile is expected to carry the reverse pile of
                    // its classes.
                    wordPile = wordItem.ConditionalPile;
                    if (wordPile == null)
                    {
                        throw new Exception("There cannot be a null pile here.");
                    }

                    // This is where we insert the probability to give us the marginal probability of  
                    // the word.
                    probability = 0;
                    int j;
                    // Sums classBest's value for each of the word's classes times the word's share
                    // of that class. It stops at the first class already flagged in Data: that
                    // class was processed earlier and the word is in its pile, so the word was
                    // reached then.
                    for (j = 0; j < wordPile.NodeCount; j++)
                    {
                        node2 = wordPile.GetNodeAt(j);
                        classID2 = node2.ID;
                        classItem2 = ClassLexicon.GetItem(classID2);
                        if (classItem2.Data != 0)
                        {
                            // It has allready been overwritten
                            break;
                        }

						if (useCorrections == true)
						{

							if (_matchCounts[classID2] > 0)
							{
								temp = (double)node2.HitCount / (double)_matchCounts[classID2];
							}
							else
							{
								temp = 0;
							}
						}
						else
						{
							temp = (double)node2.HitCount / (double)(classItem2.HitCount);
						}
						probability += classBest.GetProbability(classID2) * temp;
                    }

                    // classItem2 is the last class looked at, so a Data of 0 means the loop
                    // covered every class of the word without meeting a flagged one.
                    if (classItem2.Data == 0)
                    {
                        // At this point, it can't be the same for every word in the pile

                        if (j < wordPile.NodeCount)
                        {
                            throw new Exception("This is bad.");
                        }

                        // _probabilityTotal adds every scored word, even those wordBest does not
                        // keep, so it is the full mass of the words that pass the filters.
                        _probabilityTotal += probability;
                        if (wordBest != null && wordBest.IsViable(probability))
                        {
                            wordBest.InsertItem(wordItem, probability);
                        }

                        if (isLastRun == true && wordBest != null)
                        {
                            // Check whether what is left can still make it past the threshold
                            probability = 1 - _probabilityTotal;
                            if (wordBest.IsViable(probability) == false)
                            {
                                isPileFinished = true;
                                isFinished = true;
                            }
                        }
                    }
                }

                // A word first reached from a later class can only draw on the leftover mass, so
                // if wordBest would not accept that, the pass stops. Otherwise the class is
                // flagged so its words are not scored again.
                if (wordBest != null && wordBest.IsViable(score) == false)
                {
                    isFinished = true;
                }
                else if (isMarkable == true)
                {
                    // Set the flag so we don't keep comparing these guys
                    classItem.Data = 1;
                }
            }

			// With a prefix and no corrections, the kept words are rescaled so the words matching
			// the prefix sum to 1: a total of 0.25 multiplies each score by 4.
			if (useCorrections == false)
			{
				if (wordBest != null && hasPrefix == true && _probabilityTotal > 0)
				{
					wordBest.CorrectProbabilities(1.0 / _probabilityTotal);
				}
			}

            // Clears the flags so the next call starts with every Data at 0; the early returns
            // above all come before any flag is set.
            foreach (BestEntry entry in classBest)
            {
                ClassLexicon.GetItem(entry.ID).Data = 0;
            }
        }

        /// <summary>
        /// Decodes a permutation index into one class per position, with position 0 as the
        /// fastest-changing digit, the order AssignTags counts in. With class counts 2 and 3
        /// (_permutationCount 6), index 4 gives subcount 2 and digit 2 for position 1, then 0 for
        /// position 0: 0 + 2 × 2 = 4. Any index below _runningCounts[n] leaves the positions above
        /// n at 0.
        /// </summary>
        public void SetPermutation(int permutationIndex)
        {
            int subcount = _permutationCount;
            
            for (int i = _depth - 1; i >= 0 ; i--)
            {
                subcount /= _classCounts[i];
                _classBubbles[i] = permutationIndex / subcount;
                permutationIndex -= _classBubbles[i] * subcount;
            }
        }

        /// <summary>
        /// Finds the most probable class at one position by adding up, per class, the shares of all
        /// combinations that put it there, then returns the top item or null. offsetFromEnd 0 is
        /// the position of wordItems[0]; positions at or beyond _depth return null.
        /// </summary>
        public LexItem GetMostLikelyTag(int offsetFromEnd)
        {
            int permutationCount;
            LexItem item;
            double probability;
            bool isFullPrediction = false;
            Best best = new Best(200);

            
            if (offsetFromEnd >= _depth)
            {
                return null;
            }


            // Within the first _runningCounts[offsetFromEnd] indices, the asked position is the
            // most significant digit, so every class it can take is visited.
            if (offsetFromEnd < _fullDepth)
            {
                isFullPrediction = true;
                permutationCount = _runningCounts[offsetFromEnd];
            }
            else
            {
                isFullPrediction = false;
                permutationCount = _tagBest.EntryCount;
            }

            for (int iPermutation = 0; iPermutation < permutationCount; iPermutation++)
            {
                if (isFullPrediction == true)
                {
                    SetPermutation(iPermutation);
                    probability = _fullProbabilities[offsetFromEnd][iPermutation] / 
                        _fullProbabilitySums[offsetFromEnd];
                }
                else
                {
                    SetPermutation(_tagBest.EntryList[iPermutation].ID);
                    probability = _tagBest.EntryList[iPermutation].Probability;
                }

                if (probability < PredictionThreshold)
                {
                    if (isFullPrediction == true)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                // The class comes straight from the decoded digit, so combinations that differ
                // only at other positions add to the same class.
                item = _conditionalPiles[offsetFromEnd].GetNodeAt(_classBubbles[offsetFromEnd]).Item;
                best.InsertItemAdditively(item, probability);
            }

            // Prints each tallied class with its summed share before returning.
            Console.WriteLine("Best");
            foreach (BestEntry entry in best.EntryList)
            {
                Console.WriteLine("{0} {1}",entry.Item.Text, entry.Probability);
            }
            if (best.EntryCount > 0)
            {
                return best.EntryList[0].Item;
            }
            return null;
        }

        public void OutputTags()
        {
        }


        /// <summary>
        /// Shortens _depth to the positions worth tagging and sets _permutationCount to the product
        /// of their class counts. It stops at the first word with no classes, after Order - 1
        /// consecutive single-class words once DepthNeeded positions are covered, or, without
        /// Viterbi, before the word that would push the product past _permutationLimit. Example
        /// with Order 3 and DepthNeeded 3: counts 2, 1, 1, 3 stop at depth 3 with 2 permutations;
        /// counts 300, 200 stop at depth 1 because 60000 exceeds 50000.
        /// </summary>
        public void SetUsableDepth()
        {
            int noBlankCount = 0;

            _permutationCount = 1;
            
            for (int i = 0; i < _depth; i++)
            {
                ListPile pile = _wordItems[i].ConditionalPile;
                if (pile == null || pile.NodeCount == 0)
                {
                    _depth = i;
                    break;
                }
                // A single-class word leaves the product unchanged; once Order - 1 consecutive
                // positions are fixed, older words cannot change the score windows of the newer
                // positions.
                if (pile.NodeCount == 1)
                {
                    noBlankCount++;

                    // Check to see if we can already stop the search, 
                    if (noBlankCount >= (Order - 1) && (i + 1) >= DepthNeeded)
                    {
                        _depth = i + 1;
                        break;
                    }
                }
                else
                {
                    _permutationCount *= pile.NodeCount;
                    // I decided to keep a limit on this because it seemed like each class should
                    // only explain a few words
                    if (!UseViterbi && _permutationCount > _permutationLimit)
                    {
                        _permutationCount /= pile.NodeCount;
                        _depth = i;
                        break;
                    }

                    noBlankCount = 0;
                }
            }
        }



        /// <summary>
        /// Allocates the per-position arrays for the depth SetUsableDepth settled on and fills the
        /// radices and running products, so it must run after _wordItems and _depth are set. Every
        /// pile read here is non-null and non-empty because SetUsableDepth stops before any that is
        /// not. Counts 2, 3, 20 give running counts 2, 6, 120.
        /// </summary>
        public void InitializeTrackingArrays()
        {
            _classCounts = new int[_depth];
            _classBubbles = new int[_depth];
            _runningCounts = new int[_depth];
            _conditionalPiles = new ListPile[_depth];
            // The extra slot past _depth holds the null that ends the class chain.
            _classItems = new LexItem[_depth + 1];

            if (UseFull == true)
            {
                _fullProbabilities = new double[_depth][];
                _fullProbabilitySums = new double[_depth];
            }

            for (int i = 0; i < _depth; i++)
            {
                _classBubbles[i] = 0;

                _conditionalPiles[i] = _wordItems[i].ConditionalPile;
                _classCounts[i] = _conditionalPiles[i].NodeCount;

                if (i == 0)
                {
                    _runningCounts[0] = _classCounts[0];
                }
                else
                {
                    _runningCounts[i] = _classCounts[i] * _runningCounts[i - 1];
                }

                // Running counts never shrink, so the qualifying positions form a prefix and
                // _fullDepth is its length: with running counts 2, 6, 120 and DepthNeeded 3, rows
                // 0 and 1 get tables and _fullDepth is 2.
                if (UseFull == true && _runningCounts[i] < _fullCountLimit && i < _fullDepthLimit && i < DepthNeeded)
                {
                    _fullDepth = i + 1;
                    _fullProbabilities[i] = new double[_runningCounts[i]];
                    for (int j = 0; j < _runningCounts[i]; j++)
                    {
                        _fullProbabilities[i][j] = 0.0;
                    }
                    _fullProbabilitySums[i] = 0.0;
                }
            }
        }

        /// <summary>
        /// Tags a word history, with wordItems[0] as the last class of the scored chain. It trims
        /// the depth, then either stores the single Viterbi permutation in _tagBest, or scores
        /// every permutation, keeping the best in _tagBest and summing exponentiated scores into
        /// the full tables. _wordItems holds the array only until this method ends, and the bias
        /// and scoring helpers read it.
        /// </summary>
        public void AssignTags(LexItem[] wordItems)
        {
            int index;
			int viterbiTerm;
            double permutationProbability;
            double permutationFactor;
            ListNode classNode;

            if (wordItems == null || wordItems.Length == 0)
            {
                return;
            }

            // Histories longer than DepthLimit are cut to their first DepthLimit words.
            _depth = (wordItems.Length > DepthLimit) ? DepthLimit : wordItems.Length;
            _fullDepth = 0;
            _wordItems = wordItems;

            // What is the largest set of permutations for which we carry the full set of results?
            // The smallest is the model's boundary between n and n - 1.
            SetUsableDepth();
            InitializeTrackingArrays();

            _tagBest.Reset();
            _classItems[_depth] = null;

            // Viterbi leaves the full tables unused and gives the chosen permutation a score of 1.
            if (UseViterbi)
            {
                // Direct final contribution, no interpolation needed.
                _fullDepth = 0;
                viterbiTerm = GetViterbiIndex();
                _tagBest.InsertID(viterbiTerm, 1);
            }
            else
            {
                for (int iPermutation = 0; iPermutation < _permutationCount; iPermutation++)
                {
                    for (index = 0; index < _depth; index++)
                    {
                        // Loads the current combination into _classItems oldest first, the layout
                        // ComputePermutationLogProbability walks.
                        classNode = _conditionalPiles[index].GetNodeAt(_classBubbles[index]);
                        // The tagger will typically keep the deepest tag at the beginning of this
                        // list, so we'll reverse it here to simplify that.
                        _classItems[_depth - index - 1] = classNode.Item;
                    }

                    // This performs the forward calculation
                    permutationProbability = ComputePermutationLogProbability();
                    if (_fullDepth > 0)
                    {
                        // exp turns the log score back into a weight. iPermutation %
                        // _runningCounts[i] keeps only the digits of positions 0..i, so each row
                        // sums the weights of combinations that agree on those positions: with
                        // counts 2 and 3, permutations 1, 3 and 5 all add to row 0, slot 1.
                        permutationFactor = Math.Exp(permutationProbability);
                        for (int i = 0; i < _fullDepth; i++)
                        {
                            _fullProbabilities[i][iPermutation % _runningCounts[i]] += 
                                permutationFactor;
                            _fullProbabilitySums[i] += permutationFactor;
                        }
                    }

                    // Small searches print every scored combination with its log score.
                    if (_permutationCount < 25)
                    {
                        Console.WriteLine("{0:000} {1} {2}", iPermutation, GetPermutationString(), 
                            permutationProbability);
                    }

                    // Log offsets to make probabilities positive so they will sort like 
                    // cardinal integers.
                    if (_tagBest.IsViable(LogOffset + permutationProbability))
                    {
                        _tagBest.InsertID(iPermutation, LogOffset + permutationProbability);
                    }

                    // Increment state of permutator
                    for (index = 0; index < _depth; index++)
                    {
                        // Odometer step: position 0 advances first and carries into the next
                        // position when it wraps, matching the digit order SetPermutation decodes.
                        _classBubbles[index]++;
                        if (_classBubbles[index] < _classCounts[index]) break;
                        _classBubbles[index] = 0;
                    }
                }

                // Larger searches print the first ten entries of _tagBest, each decoded back into
                // class names.
                if (_permutationCount >= 25)
                {
                    for (int n = 0; n < 10; n++)
                    {
                        BestEntry entry = _tagBest.EntryList[n];
                        SetPermutation(entry.ID);
                        Console.WriteLine("{0:000} {1} {2}", entry.ID, GetPermutationString(), 
                            entry.Probability - LogOffset);
                    }
                }

                // Scales each row to sum to 1; _fullProbabilitySums keeps the totals from before
                // scaling.
                if (_fullDepth > 0)
                {
                    for (int n = 0; n < _fullDepth; n++)
                    {
                        double denominator = 1.0 / _fullProbabilitySums[n];
                        for (int j = 0; j < _runningCounts[n]; j++)
                        {
                            _fullProbabilities[n][j] *= denominator;
                        }
                    }
                }

                // We need to do this because we want them to sort like cardinal numbers,
                // which means they must not be negative.
                _tagBest.LogNormalize(LogOffset);
            }

            _wordItems = null;
        }

        /// <summary>
        /// Spells out the combination currently in _classBubbles as class texts, oldest position
        /// first, each followed by a space; it rewrites _classItems along the way.
        /// </summary>
        public string GetPermutationString()
        {
            ListNode classNode;
            string result;

            for (int i = 0; i < _depth; i++)
            {
                // The tagger will typically keep the deepest tag at the beginning of this
                // list, so we'll reverse it here to simplify that.

                classNode = _conditionalPiles[i].GetNodeAt(_classBubbles[i]);
                _classItems[_depth - i - 1] = classNode.Item;
            }


            result = "";
            for (int i = 0; i < _depth; i++)
            {
                result += _classItems[i].Text;
                result += " ";
            }


            return result;
        }




        /// <summary>
        /// Picks the pass by the effective order, the smaller of Order and _depth: 2 runs the
        /// first-order pass, 3 the second-order one, and anything else, such as a one-word history,
        /// throws.
        /// </summary>
        public void RunForwardBackward(bool useBackward)
        {
            int order = Order;

            if (_depth < order)
            {
                order = _depth;
            }

            if (order == 2)
            {
                RunFirstOrderForwardBackward(useBackward);
            }
            else if (order == 3)
            {
                RunSecondOrderForwardBackward(useBackward);
            }
            else
            {
                throw new Exception("Forward-backward algorithm only supported for 2nd and 3rd order paths.");
            }
        }

        /// <summary>
        /// Runs a normalised forward pass from the oldest position to the newest. Each step weights
        /// the previous column by the class-to-class probabilities from ChildPile and by the newer
        /// position's bias. If asked, it then runs a backward pass from the newest position and
        /// multiplies alpha by beta at every step except the last. Row k of alpha and beta belongs
        /// to position _depth - 1 - k. A position with more than OverlapLimit classes makes it
        /// return before any scoring.
        /// </summary>
        public void RunFirstOrderForwardBackward(bool useBackward)
        {
            ListNode classNode1 = null;
            ListNode classNode2 = null;
            ListPile thisPile = null, nextPile = null;
            ListNode node;
            ListPile pile;
            LexItem item;
            int counter, index1, index2, psi;
            double arc, factor, normalizer, temp;
            double[]    previous, next;
            double[][]  alpha;
            double[][]  beta;
            double[]    normalizers;

            int firstDimension = 1;

            alpha = new double[_depth][];
            beta = new double[_depth][];
            normalizers = new double[_depth];

            // Deal with dimensions
            for (psi = 0; psi < _depth; psi++)
            {
                thisPile = _conditionalPiles[psi];
                if (thisPile.NodeCount > OverlapLimit)
                {
                    return;
                }
                if (thisPile.NodeCount > firstDimension)
                {
                    firstDimension = thisPile.NodeCount;
                }
                alpha[_depth - 1 - psi] = new double[thisPile.NodeCount];
                if (useBackward == true)
                {
                    beta[_depth - 1 - psi] = new double[thisPile.NodeCount];
                }
            }

            // Run the initial start alpha forward step
            thisPile = _conditionalPiles[_depth - 1];
            previous = alpha[0];
            normalizer = 0;

            // The oldest position starts from each class's lexicon probability times the initial
            // bias, scaled so the column sums to 1; an all-zero column is left as it is.
            for (int i = 0; i < thisPile.NodeCount; i++)
            {
                classNode1 = thisPile.GetNodeAt(i);
                item = classNode1.Item;
                factor = GetBias(_initialBiasType, thisPile, classNode1, _wordItems[_depth - 1]);
                temp = ClassLexicon.GetProbability(item) * factor;
                alpha[0][i] = temp;
                normalizer += temp;
            }
            if (normalizer > 0)
            {
                temp = 1.0 / normalizer;
                for (int i = 0; i < thisPile.NodeCount; i++)
                {
                    alpha[0][i] *= temp;
                }
            }
            else
            {
                temp = 1.0;
            }
            normalizers[0] = temp;

            psi = _depth - 2;
            // Run the rest of the forward alphas
            for (counter = 1; counter < _depth; counter++)
            {
                next = alpha[counter];
                previous = alpha[counter - 1];

                thisPile = _conditionalPiles[psi + 1];
                nextPile = _conditionalPiles[psi];

                normalizer = 0;
                // next[index2] sums, over every class of the older position, the arc probability
                // into class index2 times that class's forward value, then applies the bias of the
                // newer word.
                for (index2 = 0; index2 < nextPile.NodeCount; index2++)
                {
                    classNode2 = nextPile.GetNodeAt(index2);
                    temp = 0;
                    for (index1 = 0; index1 < thisPile.NodeCount; index1++)
                    {
                        classNode1 = thisPile.GetNodeAt(index1);
                        item = classNode1.Item;
                        arc = 0;
                        pile = item.ChildPile;
                        if (pile != null)
                        {
                            node = pile.GetNode(classNode2.Item);
                            arc = pile.GetProbability(node);
                        }
                        temp += arc * previous[index1];
                    }
                    temp *= GetBias(_normalBiasType, nextPile, classNode2, _wordItems[psi]);
                    normalizer += temp;
                    next[index2] = temp;
                }

                if (normalizer > 0)
                {
                    temp = 1.0 / normalizer;
                    for (index2 = 0; index2 < nextPile.NodeCount; index2++)
                    {
                        next[index2] *= temp;
                    }
                }
                else
                {
                    temp = 1.0;
                }
                normalizers[0] = temp;
                psi--;
            }


            if (useBackward == false)
            {
                return;
            }


            // Work out backwards probabilities
            double[] factors = new double[firstDimension];

            // Set first step values
            nextPile = _conditionalPiles[0];
            // The newest position's backward values start at 1.
            next = beta[_depth - 1];
            for (index2 = 0; index2 < nextPile.NodeCount; index2++)
            {
                beta[_depth - 1][index2] = 1.0;
            }

            // Run the rest of the betas
            psi = _depth - 2;
            for (counter = 1; counter < _depth; counter++)
            {
                next = beta[psi];
                previous = beta[psi + 1];

                thisPile = _conditionalPiles[counter];
                nextPile = _conditionalPiles[counter - 1];

                // The biases of the newer position are computed once per step and applied inside
                // each arc.
                for (index1 = 0; index1 < nextPile.NodeCount; index1++)
                {
                    classNode1 = nextPile.GetNodeAt(index1);
                    factors[index1] = GetBias(_normalBiasType, nextPile, classNode1, _wordItems[counter - 1]);
                }

                normalizer = 0;
                for (index2 = 0; index2 < thisPile.NodeCount; index2++)
                {
                    classNode1 = thisPile.GetNodeAt(index2);
                    temp = 0.0;
                    item = classNode1.Item;
                    pile = item.ChildPile;
                    // Here, the alpha factors are stacked up on the outside
                    for (index1 = 0; index1 < nextPile.NodeCount; index1++)
                    {
                        classNode2 = nextPile.GetNodeAt(index1);
                        arc = 0;
                        if (pile != null)
                        {
                            node = pile.GetNode(classNode2.Item);
                            arc = pile.GetProbability(node);
                            arc *= factors[index1];
                        }
                        temp += arc * previous[index1];
                    }

                    next[index2] = temp;
                    normalizer += temp;
                }

                if (normalizer > 0)
                {
                    factor = normalizers[psi];
                    for (index2 = 0; index2 < thisPile.NodeCount; index2++)
                    {
                        next[index2] *= factor;
                    }
                }

                psi--;
            }

            // The last row, the newest position, is not combined.
            int psii = _depth - 1;
            for (counter = 0; counter < _depth - 1; counter++)
            {
                // Last and first fall away and don't have this property
                thisPile = _conditionalPiles[psii];
                for (index2 = 0; index2 < thisPile.NodeCount; index2++)
                {
                    alpha[counter][index2] *= beta[counter][index2];
                }
                psii--;
            }
        }

        public void RunSecondOrderForwardBackward(bool useBackward)
        {
        }

        /// <summary>
        /// Same dispatch as RunForwardBackward, returning a permutation index in the layout
        /// SetPermutation decodes.
        /// </summary>
        public int GetViterbiIndex()
        {
            int order = Order;

            if (_depth < order)
            {
                order = _depth;
            }

            if (order == 2)
            {
                return GetFirstOrderViterbiIndex();
            }
            else if (order == 3)
            {
                return GetSecondOrderViterbiIndex();
            }
            else
            {
                throw new Exception("Viterbi algorithm only supported for 2nd and 3rd order paths.");
            }
        }

        /// <summary>
        /// Finds the highest-scoring combination under the three-class model in log space. Its
        /// states are pairs of classes at two neighbouring positions, flattened as newer index ×
        /// older pile size + older index. Only two rows of alpha are kept, and the best oldest
        /// class for each state goes into backpointers. The best final pair is traced back and
        /// packed into a mixed-radix permutation index, which is printed and returned.
        /// </summary>
        public int GetSecondOrderViterbiIndex()
        {
            ListNode classNode = null, classNode2 = null, classNode3 = null;
            ListNode node;
            ListPile pile;
            ListPile thisPile = null, nextPile = null, lastPile = null;
            LexItem item;
            int maxPermutatedSize = 0;
            int lBack, lMiddle, lBest, lState, lSpecial, lLast, lColumn;
            int bestIndex = 0;
            int psi, counter;
            double arc, factor, temp;
            double maximum = 0;
            double[]    previous, next;
            int[][] backpointers = new int[_depth][];
            double[][]  alpha;

            // Deal with dimensions
            for (psi = 1; psi < _depth; psi++)
            {
                // backpointers[_depth - psi] has one slot per pair of classes at positions psi - 1
                // and psi, the state layout of the step that scores position psi - 1.
                lSpecial = _conditionalPiles[psi - 1].NodeCount * _conditionalPiles[psi].NodeCount;
                if (lSpecial > maxPermutatedSize)
                {
                    maxPermutatedSize = lSpecial;
                }
                backpointers[_depth - psi] = new int[lSpecial];
            }

            alpha = new double[2][];
            for (lState = 0; lState < 2; lState++)
            {
                alpha[lState] = new double[maxPermutatedSize];
            }

            // Run the initial start alpha forward step
            thisPile = _conditionalPiles[_depth - 1];
            next = alpha[0];
            // Start column: log lexicon probability plus log initial bias for each class at the
            // oldest position.
            for (lState = 0; lState < thisPile.NodeCount; lState++)
            {
                classNode = thisPile.GetNodeAt(lState);
                item = classNode.Item;
                factor = GetLogBias(_initialBiasType, thisPile, classNode, _wordItems[_depth - 1]);
                alpha[0][lState] = Math.Log(ClassLexicon.GetProbability(item)) + factor;
            }
            
            thisPile = _conditionalPiles[_depth - 1];
            nextPile = _conditionalPiles[_depth - 2];
            next = alpha[1];
            previous = alpha[0];

            // The second column scores each (second-oldest, oldest) pair with the two-class arc. A
            // pair is stored at lBack × oldest count + lBest, and no choice needs recording yet.
            lSpecial = 0; // permutation index for navigation
            for (lBack = 0; lBack < nextPile.NodeCount; lBack++)
            {
                classNode2 = nextPile.GetNodeAt(lBack);
                factor = GetLogBias(_normalBiasType, nextPile, classNode2, _wordItems[_depth - 2]);
                for (lBest = 0; lBest < thisPile.NodeCount; lBest++)
                {
                    classNode = thisPile.GetNodeAt(lBest);
                    item = classNode.Item;
                    arc = 0;
                    pile = item.ChildPile;
                    if (pile != null)
                    {
                        node = pile.GetNode(classNode2.Item);
                        arc = pile.GetProbability(node);
                    }

                    if (arc <= ProbabilityThreshold)
                    {
                        temp = LogProbabilityThreshold;
                    }
                    else 
                    {
                        temp = Math.Log(arc);
                    }

                    temp += factor + previous[lBest];
                    next[lSpecial] = temp;
                    lSpecial++;
                }
            }

            // Ends the chain that ComputeProbability reads, so its two context classes come from
            // slots 0 and 1.
            _classItems[Order - 1] = null;

            // Run the rest of the forward alphas
            psi = _depth - 3;
            for (counter = 2; counter < _depth; counter++)
            {
                next = alpha[counter % 2];
                previous = alpha[(counter + 1) % 2];
                thisPile = _conditionalPiles[psi + 2];
                nextPile = _conditionalPiles[psi + 1];
                lastPile = _conditionalPiles[psi];

                // Because the arc probabilities need to be calculated from a third probability,
                // we need a triple-deep nested for loop.

                lSpecial = 0;
                // For each newest class lState and middle class lMiddle, keeps the best oldest
                // class lBack. lLast walks the previous row in the same middle-major order it was
                // written, and restarts for each lState.
                for (lState = 0; lState < lastPile.NodeCount; lState++)
                {
                    classNode3 = lastPile.GetNodeAt(lState);
                    item = classNode3.Item;
                    factor = GetLogBias(_normalBiasType, lastPile, classNode3, _wordItems[psi]);
                    lLast = 0;
                    for (lMiddle = 0; lMiddle < nextPile.NodeCount; lMiddle++)
                    {
                        classNode2 = nextPile.GetNodeAt(lMiddle);
                        _classItems[1] = classNode2.Item;
                        for (lBack = 0; lBack < thisPile.NodeCount; lBack++)
                        {
                            classNode = thisPile.GetNodeAt(lBack);
                            _classItems[0] = classNode.Item;

                            // arc probability is computed from trilevel
                            arc = ComputeProbability(item, 0, Order);
                            if (arc <= ProbabilityThreshold)
                            {
                                temp = LogProbabilityThreshold;
                            }
                            else 
                            {
                                temp = Math.Log(arc);
                            }

                            temp += factor + previous[lLast];

                            // maximum restarts at the first candidate of each state, so values
                            // from other states never carry over.
                            if (lBack == 0 || temp > maximum)
                            {
                                maximum = temp;
                                bestIndex = lBack;
                            }
                            lLast++;
                        }
                        // The state index is lState × middle pile size + lMiddle, the layout the
                        // next step reads as its previous row.
                        next[lSpecial] = maximum;
                        backpointers[counter][lSpecial] = bestIndex;
                        lSpecial++;
                    }
                }
                psi--;
            }

            // Find the best value in the last row
            lBack = 0;
            lMiddle = 0;
            lBest = 0;
            lLast = 0;
            // lastPile and nextPile are still the piles of positions 0 and 1 from the final step,
            // and next holds that step's row.
            for (lState = 0; lState < lastPile.NodeCount; lState++)
            {
                for (lColumn = 0; lColumn < nextPile.NodeCount; lColumn++)
                {
                    if (lLast == 0 || next[lLast] > maximum)
                    {
                        maximum = next[lLast];
                        lBest = lState;
                        lMiddle = lColumn;
                        lBack = backpointers[_depth - 1][lLast];
                    }
                    lLast++;
                }
            }

            // Track back
            lSpecial = lBest;
            psi = _depth - 2;
            // Each step shifts the window one position older: the middle class becomes the newer
            // of the pair, the stored older class becomes the middle, and the backpointer for that
            // pair gives the next older class. Each settled class is added as digit i, weighted by
            // _runningCounts[i - 1].
            for (int i = 1; i < _depth - 2; i++)
            {
                nextPile = _conditionalPiles[i + 1];
                lBest = lMiddle;
                lMiddle = lBack;
                lBack = backpointers[psi][lBest * nextPile.NodeCount + lMiddle];
                lSpecial += lBest * _runningCounts[i - 1];
                psi--;
            }
            // The last two classes fill the two most significant digits.
            lSpecial += lMiddle * _runningCounts[_depth - 3];
            lSpecial += lBack * _runningCounts[_depth - 2];

            // Leaves _classBubbles on the chosen combination, so GetPermutationString prints it.
            SetPermutation(lSpecial);
            Console.WriteLine("{0:000} {1} {2}", lSpecial, GetPermutationString(), maximum);

            return lSpecial;
        }


        /// <summary>
        /// Finds the highest-scoring combination with two-class arcs in log space, keeping two
        /// rolling rows of alpha and one backpointer per class per position, then packs the traced
        /// path into a permutation index. It returns -1 without searching when a position has more
        /// than OverlapLimit classes.
        /// </summary>
        public int GetFirstOrderViterbiIndex()
        {
            ListNode classNode1 = null;
            ListNode classNode2 = null;
            ListPile thisPile = null, nextPile = null;
            ListNode node;
            ListPile pile;
            LexItem item;
            double arc, temp;
            double score = 0.0;
            double maximum = 0.0f;
            int maxIndex = -1;
            double[] previous, next;
            int[][] backpointers = new int[_depth][];
            double[][] alpha;
            int maxDimension2 = 0;
            int lLast, lSpecial, psi, lBack;



            for (psi = 0; psi < _depth; psi++)
            {
                thisPile = _conditionalPiles[psi];
                if (thisPile.NodeCount > OverlapLimit)
                {
                    return -1;
                }
                if (thisPile.NodeCount > maxDimension2)
                {
                    maxDimension2 = thisPile.NodeCount;
                }
                backpointers[_depth - 1 - psi] = new int[thisPile.NodeCount];
            }
            alpha = new double[Order][];
            for (lBack = 0; lBack < Order; lBack++)
            {
                alpha[lBack] = new double[maxDimension2];
            }

            // Run the initial start alpha forward step
            thisPile = _conditionalPiles[_depth - 1];
            next = alpha[0];

            // Start row: the oldest position's log lexicon probability plus initial bias; its
            // backpointers point to themselves.
            for (lBack = 0; lBack < thisPile.NodeCount; lBack++)
            {
                classNode1 = thisPile.GetNodeAt(lBack);
                item = classNode1.Item;
                temp = GetLogBias(_initialBiasType, thisPile, classNode1, _wordItems[_depth - 1]);
                alpha[0][lBack] = Math.Log(ClassLexicon.GetProbability(item)) + temp;
                backpointers[0][lBack] = lBack;
            }

            // Run the rest of the forward alphas
            lLast = _depth - 2;
            // Step psi scores position lLast, which is _depth - 1 - psi, from the position just
            // older, keeping the best predecessor for each class.
            for (psi = 1; psi < _depth; psi++)
            {
                next = alpha[psi % 2];
                previous = alpha[(psi + 1) % 2];
                thisPile = _conditionalPiles[lLast + 1];
                nextPile = _conditionalPiles[lLast];

                for (lSpecial = 0; lSpecial < nextPile.NodeCount; lSpecial++)
                {
                    classNode2 = nextPile.GetNodeAt(lSpecial);
                    temp = GetLogBias(_normalBiasType, nextPile, classNode2, 
                                                                      _wordItems[lLast]);
                    for (lBack = 0; lBack < thisPile.NodeCount; lBack++)
                    {
                        classNode1 = thisPile.GetNodeAt(lBack);
                        item = classNode1.Item;
                        arc = 0;
                        pile = item.ChildPile;
                        if (pile != null)
                        {
                            node = pile.GetNode(classNode2.Item);
                            arc = pile.GetProbability(node);
                        }

                        if (arc <= ProbabilityThreshold)
                        {
                            score = LogProbabilityThreshold;
                        }
                        else 
                        {
                            score = Math.Log(arc);
                        }

                        score += temp + previous[lBack];
                        if (lBack == 0 || score > maximum)
                        {
                            maximum = score;
                            maxIndex = lBack;
                        }
                    }

                    next[lSpecial] = maximum;

                    backpointers[psi][lSpecial] = maxIndex;
                }
                lLast--;
            }

            // Find the best value in the last row
            for (lSpecial = 0; lSpecial < nextPile.NodeCount; lSpecial++)
            {
                // The final row belongs to position 0; its best class is the low digit of the
                // result.
                if (lSpecial == 0 || next[lSpecial] > maximum)
                {
                    maximum = next[lSpecial];
                    maxIndex = lSpecial;
                }
            }

            lBack = 0;
            // Track back
            psi = _depth - 1;
            // Digits are added newest first: position 0's class is the low digit, and each
            // backpointer step moves one position older and one place higher, weighted by
            // _runningCounts. With counts 2 and 3 and classes 1 then 2, the index is 1 + 2 × 2 =
            // 5.
            for (lSpecial = 0; lSpecial < _depth; lSpecial++)
            {
                if (lSpecial == 0)
                {
                    lBack = maxIndex;
                }
                else
                {
                    lBack += maxIndex * _runningCounts[lSpecial - 1];
                }
                maxIndex = backpointers[psi][maxIndex];
                psi--;
            }
            
			SetPermutation(lBack);
            Console.WriteLine("{0:000} {1} {2}", lBack, GetPermutationString(), maximum);

            return lBack;
        }


        /// <summary>
        /// Log of GetBias, with None mapped to 0 so no log is taken; a bias of 0 gives negative
        /// infinity.
        /// </summary>
        private double GetLogBias(TaggerBiasType biasType, ListPile conditionalPile, ListNode classNode, 
            LexItem wordItem)
        {
            if (biasType == TaggerBiasType.None)
            {
                return 0;
            }
            return Math.Log(GetBias(biasType, conditionalPile, classNode, wordItem));
        }

        /// <summary>
        /// Weights a candidate class for a word, starting from the pile's probability for that
        /// class; None gives 1, and Dummy uses _normalBiasType. The linear types divide by the
        /// class's lexicon probability, and the non-lazy ones also multiply by the word's tagger
        /// probability, giving P(c | w) P(w) / P(c), which is P(w | c) by Bayes' rule when the
        /// inputs are those probabilities. The trilevel types put that value into three bins: 0.05
        /// falls in the middle bin and returns 0.5.
        /// </summary>
        private double GetBias(TaggerBiasType biasType, ListPile conditionalPile, ListNode classNode, 
            LexItem wordItem)
        {
            if (biasType == TaggerBiasType.None)
            {
                return 1;
            }

            double probability = conditionalPile.GetProbability(classNode);

            if (biasType == TaggerBiasType.Dummy)
            {
                biasType = _normalBiasType;
            }

            switch (biasType)
            {
                // No bias; constant function; yes, I know it will throw off the balance in
                // situations with false conditional independence.
                case TaggerBiasType.None:
                    return 1;

                    // Remove the occurance probability of the class
                case TaggerBiasType.PWGLinear:
                    if (wordItem != null)
                    {
                        probability *= WordLexicon.GetTaggerProbability(wordItem);
                    }
                    probability /= ClassLexicon.GetProbability(classNode.Item);
                    return probability;

                    // Remove the occurance probability of the class, but don't worry about the word, 
                    // we're already there
                case TaggerBiasType.PWGLazyLinear:
                    probability /= ClassLexicon.GetProbability(classNode.Item);
                    return probability;


                    // Remove the occurance probability of the class, and round it off to fit in three
                    // bins
                case TaggerBiasType.PWGTrilevel:
                    if (wordItem != null)
                    {
                        probability *= WordLexicon.GetTaggerProbability(wordItem);
                    }
                    probability /= ClassLexicon.GetProbability(classNode.Item);
                    if (probability < .01)
                    {
                        return .125;
                    }
                    if (probability < .1)
                    {
                        return .5;
                    }
                    return 1;


                    // May be useful if we modeled the word's presence as a function of the class
                case TaggerBiasType.PWGLazyTrilevel:
                    probability /= ClassLexicon.GetProbability(classNode.Item);
                    if (probability < .01)
                    {
                        return .125;
                    }
                    if (probability < .1)
                    {
                        return .5;
                    }
                    return 1;

                default:
                    return 1;
            }
        }


        /// <summary>
        /// Scores the combination loaded in _classItems, oldest first, as a sum of log
        /// probabilities plus log biases, each position given at most Order - 1 older classes; the
        /// first class uses its lexicon probability and the initial bias. While a class is scored,
        /// its own slot is set to null so the context slice ends there, and the class is passed
        /// separately. The slot is written back on the next step and after the loop, so _classItems
        /// is unchanged on return.
        /// </summary>
        private double ComputePermutationLogProbability()
        {
            int iStart, chainStart, index, offset, order;
            int startLimit, orderLimit;
            LexItem classItem = null;
            double classProbability, bias, probability;

            probability = 0;

            // With _depth 4 and Order 3, startLimit is 2 and orderLimit 3, giving four steps:
            // index 0 alone, index 1 after 0, index 2 after 0 and 1, index 3 after 1 and 2. With
            // _depth at or under Order, the window always starts at 0 and grows to the whole
            // chain.
            startLimit = 1;
            orderLimit = _depth;
            if (_depth > Order)
            {
                startLimit = _depth - Order + 1;
                orderLimit = Order;
            }

            iStart = 0;
            index = 0;
            // offset is the word position of the scored class, running from _depth - 1 down to 0,
            // so bias lookups use that word's pile and digit.
            offset = _depth - 1;

            // Now we are summing probabilities in log-space
            while (iStart < startLimit)
            {
                // Restore the N-1'th iClassItem to its proper place in the chain
                if (index > 0 && index <= _depth)
                {
                    _classItems[index - 1] = classItem;
                }


                if (index < _depth)
                {
                    classItem = _classItems[index];
                }

                // Save the zero'th element of the next order chain, but erase it for now
                _classItems[index] = null;

                // chainStart is taken before iStart moves, so the window for index runs from
                // chainStart up to index.
                chainStart = iStart;

                if (index >= (orderLimit - 1))
                {
                    // everything to the left has been done
                    iStart++;
                }

                order = index - chainStart + 1;
                // A null at chainStart means the window holds only the scored class, which happens
                // only at index 0.
                if (_classItems[chainStart] == null)
                {
                    bias = GetLogBias(_initialBiasType, _conditionalPiles[offset],
                        _conditionalPiles[offset].GetNodeAt(_classBubbles[offset]),
                        _wordItems[offset]);
                    classProbability = ClassLexicon.GetProbability(classItem);
                }
                else
                {
                    bias = GetLogBias(_normalBiasType, _conditionalPiles[offset],
                        _conditionalPiles[offset].GetNodeAt(_classBubbles[offset]),
                        _wordItems[offset]);
                    classProbability = ComputeProbability(classItem, chainStart, order);
                }

                if (classProbability < ProbabilityThreshold)
                {
                    probability += LogProbabilityThreshold;
                }
                else
                {
                    probability += Math.Log(classProbability);
                }
                probability += bias;

                index++;
                offset--;
            }
            // Restore the zero'th element of the next order chain
            if (index > 0 && index <= _depth)
            {
                _classItems[index - 1] = classItem;
            }


            return probability;
        }



        /// <summary>
        /// Looks up the probability of classItem from the piles reached from the context in
        /// _classItems starting at initialIndex. For order 3 with blending, it takes 0.3 times the
        /// probability from the pile reached from the class at initialIndex + 1, plus 0.7 times the
        /// one reached from initialIndex, for example 0.3 × 0.2 + 0.7 × 0.5 = 0.41. The second pile
        /// is only read when the first exists, and a missing pile or node adds 0.
        /// </summary>
        private double ComputeProbability(LexItem classItem, int initialIndex, int order)
        {
            ListNode node;
            ListPile pile;
            double retval = 0;
			LexItem item = _classItems[initialIndex + 1];


            if (order == 3 && UseBlending == true)
            {
                pile = item.GetPile(_classItems, initialIndex + 2);
                if (pile != null)
                {
                    node = pile.GetNode(classItem);
                    if (node != null)
					{
						retval = 0.3 * pile.GetProbability(node);
					}

					pile = (_classItems[initialIndex]).GetPile(_classItems, initialIndex + 1);
					if (pile != null)
					{
						ListNode node2 = pile.GetNode(classItem);
						if (node2 != null)
                        {
							retval += 0.7 * pile.GetProbability(node2);
						}
					}
					
                }
            }
            else
            {
                pile = (_classItems[initialIndex]).GetPile(_classItems, initialIndex + 1);
                if (pile != null)
                {
                    node = pile.GetNode(classItem);
                    if (node != null)
                    {
                        retval = pile.GetProbability(node);
                    }
                }
            }

            return retval;
        }




        /// <summary>
        /// Builds reverse links: for every item of the word lexicon that has a conditional pile,
        /// each item listed in that pile gets the first item added to its own conditional pile with
        /// the same hit count, and the pile is created when missing. ConvertClasses uses such
        /// paired piles to go from a class to its words and from a word back to its classes.
        /// </summary>
        public void GeneratePWGConditionals()
        {
            if (ClassLexicon == null || WordLexicon == null)
            {
                throw new Exception("Need class and word lexicons");
            }

            // This is a STRAIGHT PWG implementation.  We go through every word pile, then we go
            // through every class perspective of that word and put that word into that pile.

            // We already know the propogation chance and the total gain-count, so this should
            // be sufficient.

            foreach (LexItem classItem in WordLexicon.ItemList)
            {
                if (classItem.ConditionalPile == null)
                {
                    continue;
                }
                foreach (ListNode wordNode in classItem.ConditionalPile.NodeList)
                {
                    LexItem wordItem = wordNode.Item;
                    if (wordItem.ConditionalPile == null)
                    {
                        wordItem.ConditionalPile = new ListPile();
                    }
                    wordItem.ConditionalPile.InsertNode(classItem, wordNode.HitCount);
                }
            }
        }
    }
}
