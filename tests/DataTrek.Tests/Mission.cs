using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DataTrek.Tests
{
    /// <summary>
    /// Plays a mission as MainWindow joins it: Generate, hand the Challenge its delegates, Run on
    /// a worker thread. The test plays the player's part through the members here.
    /// </summary>
    sealed class Mission : IDisposable
    {
        [ModuleInitializer]
        internal static void LoadConfig()
        {
            Config.Init();
            // Each mission and each player blocks a thread of the pool while it waits.
            ThreadPool.SetMinThreads(64, 64);
        }

        public readonly Generator generator;
        public readonly Challenge challenge;
        public readonly string folder = Directory.CreateTempSubdirectory("datatrek").FullName;
        // The files the mission handed over, one for each RECEIVE.
        public readonly List<string> received = new List<string>();
        // Writes the answer file for SEND and returns its path; null cancels the choice.
        public Func<Mission, string> answer;
        // Whether the buttons read as pressed; a player that must listen first holds them.
        public volatile bool pressButtons = true;
        readonly List<string> dialogue = new List<string>();
        Task task;
        Task player = Task.CompletedTask;

        public Mission(Generator generator, Func<Mission, string> answer = null, bool pressButtons = true)
        {
            this.generator = generator;
            this.answer = answer;
            this.pressButtons = pressButtons;
            challenge = generator.Generate();
            challenge.onCharacterSay += (character, text, clear) =>
            {
                lock (dialogue)
                {
                    dialogue.Add(text);
                    Monitor.PulseAll(dialogue);
                }
            };
            challenge.chooseOutputStreamFunc = () =>
            {
                string path = Path.Combine(folder, "received" + received.Count);
                received.Add(path);
                return path;
            };
            challenge.chooseInputStreamFunc = () => this.answer(this);
            challenge.checkButtonPressedFunc = button =>
            {
                if (this.pressButtons)
                    return true;
                Thread.Sleep(20);
                return false;
            };
            task = Task.Run(challenge.Run);
        }

        public string Dialogue
        {
            get { lock (dialogue) return string.Join("\n", dialogue); }
        }

        public string LastSaid
        {
            get { lock (dialogue) return dialogue.Last(); }
        }

        /// <summary>
        /// Waits until the dialogue says something that matches the pattern.
        /// </summary>
        public Match WaitFor(string pattern)
        {
            DateTime deadline = DateTime.Now.AddMinutes(3);
            lock (dialogue)
            {
                while (true)
                {
                    Match match = Regex.Match(string.Join("\n", dialogue), pattern);
                    if (match.Success)
                        return match;
                    if (task.IsCompleted || DateTime.Now > deadline)
                        throw new TimeoutException("The dialogue never said " + pattern + ":\n" + string.Join("\n", dialogue));
                    Monitor.Wait(dialogue, 200);
                }
            }
        }

        /// <summary>
        /// Plays the player's own program on a thread of its own, beside the mission.
        /// </summary>
        public void Play(Action<Mission> playerProgram)
        {
            player = Task.Run(() => playerProgram(this));
        }

        public void Finish()
        {
            // A player that broke down is reported at once rather than when the mission times out.
            Task.WaitAny(new[] { task, player }, TimeSpan.FromMinutes(8));
            if (player.IsFaulted)
                player.GetAwaiter().GetResult();
            Assert.True(task.Wait(TimeSpan.FromMinutes(8)), "The mission did not end:\n" + Dialogue);
        }

        public void AssertSuccess()
        {
            Finish();
            Assert.True(ChallengeResult.success == challenge.result, Dialogue);
            Assert.Equal(1f, challenge.completion, 3);
            Assert.Matches("^[A-Z0-9]{8}$", generator.GetResultCode());
        }

        public void AssertFailed(string message)
        {
            Finish();
            Assert.Equal(ChallengeResult.failed, challenge.result);
            Assert.Equal(message, LastSaid);
        }

        public void AssertError(string messageStart)
        {
            Finish();
            Assert.Equal(ChallengeResult.error, challenge.result);
            Assert.StartsWith(messageStart, challenge.errorMessage);
        }

        /// <summary>
        /// Writes an answer file in the mission's folder and returns its path.
        /// </summary>
        public string Write(Action<BinaryWriter> write)
        {
            string path = Path.Combine(folder, "sent" + Guid.NewGuid());
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
                write(writer);
            return path;
        }

        public string WriteLines(Encoding encoding, IEnumerable<string> lines)
        {
            string path = Path.Combine(folder, "sent" + Guid.NewGuid());
            using (StreamWriter writer = new StreamWriter(path, false, encoding))
            {
                foreach (string line in lines)
                    writer.WriteLine(line);
            }
            return path;
        }

        /// <summary>
        /// The encoding the data officer named, and the text file handed over, read with it.
        /// </summary>
        public Encoding TextEncoding
        {
            get
            {
                string name = WaitFor("(ASCII|UTF8|UTF32)").Groups[1].Value;
                return name == "ASCII" ? Encoding.ASCII : name == "UTF8" ? Encoding.UTF8 : Encoding.UTF32;
            }
        }

        public string[] ReceivedLines(int index = 0)
        {
            return File.ReadAllLines(received[index], TextEncoding).Select(line => line.TrimStart('\uFEFF')).ToArray();
        }

        public void Dispose()
        {
            challenge.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
