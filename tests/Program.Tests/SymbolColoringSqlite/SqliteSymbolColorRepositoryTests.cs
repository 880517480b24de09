/*
 * Writes a fixed set of symbol people and colour replacements to a temporary SQLite file, then
 * checks what a second SqliteSymbolColorRepository on that file reads back. Each test instance
 * builds its own file name from a new Guid, and Dispose deletes the file, so tests share no data.
 * The Persist helper disposes its writer before a test opens a reader on the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Briteza.SymbolColoring;
using Briteza.SymbolColoring.Interfaces;
using Briteza.SymbolColoring.Sqlite;
using SQLite.Net;
using SQLite.Net.Platform.Win32;
using Xunit;

namespace Program.Tests.SymbolColoringSqlite
{
    /// <summary>
    /// The symbol colour file: people colours and colour replacements written by Persist and read
    /// back through a new repository on the same file.
    /// </summary>
    public sealed class SqliteSymbolColorRepositoryTests : IDisposable
    {
        private readonly string _dbFile = Path.Combine(Path.GetTempPath(), $"symbolcolors-{Guid.NewGuid():N}.sqlite");
        private readonly SQLitePlatformWin32 _platform = new SQLitePlatformWin32();

        private static SymbolColor Color(uint rgb) => new SymbolColor(rgb);

        private static readonly SymbolPersonColors Adult = new SymbolPersonColors(Color(0xf7d1a8), Color(0x613717), Color(0xa67c52), null, null);
        /// <summary>
        /// Only the child sets the fourth and fifth colours, and it has no hair or line. Reading
        /// back must therefore keep both the nulls and the values in their own positions.
        /// </summary>
        private static readonly SymbolPersonColors Child = new SymbolPersonColors(Color(0xce976d), null, null, Color(0x101010), Color(0xffffff));

        private static void AssertColors(SymbolPersonColors[] expected, IReadOnlyCollection<ISymbolPersonColors> actual)
        {
            Assert.Equal(expected.Length, actual.Count);
            // Zip stops at the shorter sequence, so the length check above is what catches extra
            // or missing colours. The pairs are compared in order.
            Assert.All(expected.Zip(actual), pair => Assert.True(pair.First.Equals(pair.Second)));
        }

        public void Dispose()
        {
            if (File.Exists(_dbFile))
                File.Delete(_dbFile);
        }

        private void Persist(Version fileVersion)
        {
            // Symbol 7 lists the child first and the primary adult second. Symbol 8 has an empty
            // people list.
            var symbols = new List<ISymbolColorInfo>
            {
                new SymbolColorInfo(7, new List<ISymbolPerson>
                {
                    new SymbolPerson("child", false, new[] { Child }),
                    new SymbolPerson("adult", true, new[] { Adult, Child }),
                }),
                new SymbolColorInfo(8, new List<ISymbolPerson>()),
            };
            // Symbol 7 gets two from-to pairs, and symbol 8 gets no replacement at all.
            var replacements = new List<ISymbolColorReplacement>
            {
                new SymbolColorReplacement(7, (Color(0x111111), Color(0x222222)), (Color(0x333333), Color(0x444444))),
            };

            // using var disposes the writer when the helper returns, before any test opens its
            // reader.
            using var writer = new SqliteSymbolColorRepository(_platform, _dbFile);
            Assert.True(writer.Persist(symbols, replacements, fileVersion));
        }

        [Fact]
        public void PersistedPeopleColoursReadBackPrimaryFirst()
        {
            Persist(new Version(2, 3));

            using var repository = new SqliteSymbolColorRepository(_platform, _dbFile);
            var people = repository.GetPeopleForSymbol(7, null);

            // The primary person is read back first, even though it was written second.
            Assert.Equal(new[] { "adult", "child" }, people.Select(p => p.Identifier));
            Assert.True(people[0].Primary);
            Assert.False(people[1].Primary);
            AssertColors(new[] { Adult, Child }, people[0].Colors);
            AssertColors(new[] { Child }, people[1].Colors);
            // The file version is read back as major.minor text.
            Assert.Equal("2.3", repository.GetRepositoryVersion());
        }

        [Fact]
        public void SymbolWithoutPeopleReadsEmptyAndUnknownSymbolReadsNull()
        {
            Persist(new Version(1, 0));

            using var repository = new SqliteSymbolColorRepository(_platform, _dbFile);

            // Symbol 8 was stored with an empty list, so it reads as empty. Symbol 9 was never
            // written, so it reads as null.
            Assert.Empty(repository.GetPeopleForSymbol(8, null));
            Assert.Null(repository.GetPeopleForSymbol(9, null));
            // Enumerating the repository yields the stored symbols. Ordering by id keeps the check
            // independent of row order.
            Assert.Equal(new[] { 7, 8 }, repository.Select(s => s.SymbolId).OrderBy(id => id));
        }

        [Fact]
        public void ReplacementColoursReadBackPairedByIndex()
        {
            Persist(new Version(1, 0));

            using var repository = new SqliteSymbolColorRepository(_platform, _dbFile);
            var replacement = repository.GetSymbolColorReplacement(7);

            // Each from colour maps to the to colour given in the same pair.
            Assert.Equal(Color(0x222222), replacement.Colors[Color(0x111111)]);
            Assert.Equal(Color(0x444444), replacement.Colors[Color(0x333333)]);
            Assert.Null(repository.GetSymbolColorReplacement(8));
            Assert.Single(repository.GetSymbolColorReplacements());
        }

        [Fact]
        public void ARepositoryThatReadsAndThenPersistsReadsWhatItWrote()
        {
            Persist(new Version(2, 3));
            using var repository = new SqliteSymbolColorRepository(_platform, _dbFile);
            Assert.Equal("2.3", repository.GetRepositoryVersion());

            // Persisting again, on a repository that has already read, replaces what the file
            // holds. Symbol 7 is gone afterwards and the version is 3.0, and null replacements are
            // accepted.
            Assert.True(repository.Persist(new List<ISymbolColorInfo>(), null, new Version(3, 0)));

            Assert.Equal("3.0", repository.GetRepositoryVersion());
            Assert.Null(repository.GetPeopleForSymbol(7, null));
        }

        [Fact]
        public void FilesOfSchema103OrOlderHaveNoReplacements()
        {
            Persist(new Version(1, 0));
            // Rewrites the file to look like an older schema: version 1.0.3 and no
            // SymbolReplacement table. This connection is closed before the repository opens the
            // file.
            using (var db = new SQLiteConnection(_platform, _dbFile))
            {
                db.Execute("UPDATE Properties SET SchemaVersion = ?", "1.0.3");
                db.Execute("DROP TABLE SymbolReplacement");
            }

            using var repository = new SqliteSymbolColorRepository(_platform, _dbFile);

            // The repository must not query the dropped table: both lookups give empty results
            // instead of failing.
            Assert.Null(repository.GetSymbolColorReplacement(7));
            Assert.Empty(repository.GetSymbolColorReplacements());
        }
    }
}
