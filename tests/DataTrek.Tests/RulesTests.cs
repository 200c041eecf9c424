/*
 * Checks the rules under the missions with direct calls: the Randomizer's draws and each captain's
 * result code for a battle code, Utils' line wrapping and page count, and the Results log written
 * and then read back through a second Init. The last test plays the demo through Mission with
 * every button check passing at once. Only the log test touches shared state, and it deletes
 * results.txt beside the test binaries first so that entries from earlier runs cannot change its
 * count.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataTrek.Code.Challenges.Generators;
using Xunit;

namespace DataTrek.Tests
{
    /// <summary>
    /// The rules under the missions: the seeded randomizer behind the result codes, the talk
    /// panels' wrapping, the log's pages and the log itself.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Two draws from the Challenge_ side and two from the User_ side, so a test can compare
        /// the two halves separately with Take(2) and Skip(2).
        /// </summary>
        static int[] Draws(Randomizer randomizer)
        {
            return new[] { randomizer.Challenge_RandomInteger(1000), randomizer.Challenge_RandomInteger(1000), randomizer.User_RandomInteger(0, 1000), randomizer.User_RandomInteger(0, 1000) };
        }

        [Fact]
        public void TheSameCaptainAndBattleCodeGiveTheSameMissionAndResultCode()
        {
            Assert.Equal(Draws(new Randomizer("KIRK", "BF1")), Draws(new Randomizer("KIRK", "BF1")));
            Assert.Equal(new BinaryFile1("KIRK", "BF1").GetResultCode(), new BinaryFile1("KIRK", "BF1").GetResultCode());
            // Another captain meets the same mission, with data and a code of their own.
            Assert.Equal(Draws(new Randomizer("KIRK", "BF1")).Take(2), Draws(new Randomizer("PICARD", "BF1")).Take(2));
            // The User_ draws, by contrast, differ between captains, and so does the result code
            // built from them.
            Assert.NotEqual(Draws(new Randomizer("KIRK", "BF1")).Skip(2), Draws(new Randomizer("PICARD", "BF1")).Skip(2));
            Assert.NotEqual(new BinaryFile1("KIRK", "BF1").GetResultCode(), new BinaryFile1("PICARD", "BF1").GetResultCode());
        }

        [Fact]
        public void WrapLinesBreaksAtSpacesAndCutsLongWords()
        {
            // At width 38 the first sentence breaks after "Esta" (35 characters), since adding "
            // parece" would make 42; the empty line stays empty; the 50-character word has no
            // space, so it is cut into 38 and 12.
            List<string> wrapped = Utils.WrapLines(new List<string> { "Bienvenido al puente, capitán. Esta parece una misión sencilla.", "", new string('X', 50) }, 38);
            Assert.Equal(new[] { "Bienvenido al puente, capitán. Esta", "parece una misión sencilla.", "", new string('X', 38), new string('X', 12) }, wrapped);
        }

        [Fact]
        public void GetPageCountRoundsUpAndIsZeroWithNoEntries()
        {
            // Pages of 3: 0 entries give 0 pages, 3 give exactly 1, and 4 round up to 2.
            Assert.Equal(0, Utils.GetPageCount(0, 3));
            Assert.Equal(1, Utils.GetPageCount(3, 3));
            Assert.Equal(2, Utils.GetPageCount(4, 3));
        }

        [Fact]
        public void TheLogKeepsItsEntriesAcrossARestart()
        {
            // The second Init plays the restart, so the entries counted afterwards can only come
            // from what the first run stored.
            File.Delete(Path.Combine(System.AppContext.BaseDirectory, "results.txt"));
            Results.Init();
            Results.AddEntry("KIRK", "BF1", 1f, ChallengeResult.success, "AB12CD34");
            Results.AddEntry("PICARD", "TS3", 0.25f, ChallengeResult.failed, "");
            Results.Init();
            Assert.Equal(2, Results.GetEntryCount());
            // Entries come back by index in the order they were added, the failed one with its
            // empty code intact.
            Results.GetEntry(1, out string captain, out string battle, out float completion, out ChallengeResult result, out string code);
            Assert.Equal(("PICARD", "TS3", 0.25f, ChallengeResult.failed, ""), (captain, battle, completion, result, code));
            Results.GetEntry(0, out captain, out battle, out completion, out result, out code);
            Assert.Equal(("KIRK", "BF1", 1f, ChallengeResult.success, "AB12CD34"), (captain, battle, completion, result, code));
        }

        [Fact]
        public void DEMO_IsPlayedByPressingTheButtonsAskedFor()
        {
            using Mission mission = new Mission(new Demo("KIRK", "DEMO"));
            // The pattern asks for READY, RECEIVE and SEND in that order, with (.|\n) letting the
            // match cross the lines the dialogue is joined with.
            mission.AssertSuccess();
            Assert.Matches("\\[READY\\](.|\\n)*\\[RECEIVE\\](.|\\n)*\\[SEND\\]", mission.Dialogue);
        }
    }
}
