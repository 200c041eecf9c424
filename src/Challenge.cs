/*
 * Builds a scripted challenge as a list of step objects recorded by chainable calls, then executes
 * that list in one loop. Builder methods only append a step bound to this instance and return the
 * instance; nothing runs until Run. Steps share data through typed slot tables addressed by
 * reserved numbers, through one condition flag that Check writes and the conditional jumps read,
 * and through named tags that map to step indexes. Run keeps performing the step at the current
 * index until some step moves state away from running. The host watches progress through the
 * events and supplies screen behavior through the public delegate fields.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Driver;

namespace DataTrek
{
    public class Challenge : IDisposable
    {
        /// <summary>
        /// Raised by Say steps and by failing Require or Action steps through _InvokeCharacterSay;
        /// the clear flag comes from the step that raised it.
        /// </summary>
        public event OnCharacterSay onCharacterSay;
        public event OnCharacterClear onCharacterClear;
        /// <summary>
        /// Raised after every IncreaseCompletion step, once the new value has been capped.
        /// </summary>
        public event OnCompletionUpdated onCompletionUpdated;
        public event OnChallengeFinished onChallengeFinished;

        /// <summary>
        /// Called with true on every pass of a WaitForButton step and with false once the press is
        /// seen; a null field makes both calls do nothing.
        /// </summary>
        public Action<ChallengeButton, bool> showButtonAction;
        /// <summary>
        /// Polled by WaitForButton, which completes only when this returns true, so leaving it null
        /// makes that step repeat for as long as Run loops.
        /// </summary>
        public Func<ChallengeButton, bool> checkButtonPressedFunc;
        /// <summary>
        /// The show, hide and rotation hooks are called through null-conditional invokes by their
        /// steps, so an unset hook turns those steps into no-ops that still advance.
        /// </summary>
        public Action<int> showSpecialElementAction;
        public Action<int> hideSpecialElementAction;
        public Action<int, int> setSpecialElementRotation;
        public Action<int, int, int> setSpecialElementPosition;

        /// <summary>
        /// Each value kind has its own table keyed by numbers from the matching _Reserve method, so
        /// int slot 0 and string slot 0 are separate entries.
        /// </summary>
        Dictionary<int, object> objectSlots = new Dictionary<int, object>();
        Dictionary<int, int> intSlots = new Dictionary<int, int>();
        Dictionary<int, float> singleSlots = new Dictionary<int, float>();
        Dictionary<int, string> stringSlots = new Dictionary<int, string>();
        Dictionary<int, bool> boolSlots = new Dictionary<int, bool>();
        Dictionary<int, byte> byteSlots = new Dictionary<int, byte>();

        /// <summary>
        /// These counters only grow and are never reset, so a released number is not handed out
        /// again: reserving three ints gives 0, 1 and 2, and after releasing 1 the next reservation
        /// still gets 3.
        /// </summary>
        int nextObjectSlot = 0,
            nextIntSlot = 0,
            nextSingleSlot = 0,
            nextStringSlot = 0,
            nextBoolSlot = 0,
            nextByteSlot = 0;

        /// <summary>
        /// Only IncreaseCompletion changes this, adding to it and capping it at 1.0.
        /// </summary>
        public float completion = 0.0f;
        /// <summary>
        /// Run sets running; Finish, a failing Require and an Action error with a message set
        /// finished; Dispose puts it back to created. Run's loop stops as soon as the value is no
        /// longer running.
        /// </summary>
        public ChallengeState state = ChallengeState.created;
        /// <summary>
        /// Holds its default until a Finish, failing Require or failing Action step assigns it.
        /// </summary>
        public ChallengeResult result;
        public string errorMessage;

        /// <summary>
        /// Filled in call order by the builder methods; a step's position in this list is what Tag
        /// records and what the jump steps move to.
        /// </summary>
        List<ChallengeStep> steps = new List<ChallengeStep>();
        /// <summary>
        /// Run resets this to 0, advances it after each ordinary completed step, and leaves it to
        /// the jump steps to move themselves.
        /// </summary>
        int stepIndex;
        List<System.Action> disposeActions = new List<System.Action>();
        /// <summary>
        /// Result of the most recent Check step; it keeps its value until the next Check, so
        /// several conditional jumps can test one check.
        /// </summary>
        bool condition = false;

        /// <summary>
        /// Maps a tag name to the index of the step that followed it when it was recorded.
        /// </summary>
        Dictionary<string, int> tags = new Dictionary<string, int>();

        public Func<string> chooseInputStreamFunc;
        public Func<string> chooseOutputStreamFunc;

        /// <summary>
        /// Private, so Create is the only way to obtain an instance.
        /// </summary>
        Challenge() { }

        public delegate void OnCharacterSay(Character character, string text, bool clear);
        public delegate void OnCharacterClear(Character character);
        public delegate void OnCompletionUpdated();
        public delegate void OnChallengeFinished(ChallengeResult result);

        /// <summary>
        /// Resets the state first, then runs the cleanup actions in the order they were registered.
        /// The list is not emptied, so a second Dispose runs every action again, and an exception
        /// from one action skips the actions after it.
        /// </summary>
        public void Dispose()
        {
            state = ChallengeState.created;
            foreach (var action in disposeActions)
                action.Invoke();
        }

        #region Internal challenge methods

        /// <summary>
        /// Actions are kept until Dispose; nothing else in this class invokes them.
        /// </summary>
        public void _AddDisposeAction(System.Action action)
        {
            disposeActions.Add(action);
        }

        /// <summary>
        /// Each _Reserve method hands out the current counter value and records a default entry
        /// under it. An object slot starts as a boxed integer 0, not null. Add cannot collide here
        /// because the counter has moved past every earlier key.
        /// </summary>
        public int _ReserveObject()
        {
            int slot = nextObjectSlot;
            objectSlots.Add(slot, 0);
            nextObjectSlot++;
            return slot;
        }

        public int _ReserveInt()
        {
            int slot = nextIntSlot;
            intSlots.Add(slot, 0);
            nextIntSlot++;
            return slot;
        }

        public int _ReserveSingle()
        {
            int slot = nextSingleSlot;
            singleSlots.Add(slot, 0.0f);
            nextSingleSlot++;
            return slot;
        }

        public int _ReserveBool()
        {
            int slot = nextBoolSlot;
            boolSlots.Add(slot, false);
            nextBoolSlot++;
            return slot;
        }

        public int _ReserveByte()
        {
            int slot = nextByteSlot;
            byteSlots.Add(slot, 0);
            nextByteSlot++;
            return slot;
        }

        public int _ReserveString()
        {
            int slot = nextStringSlot;
            stringSlots.Add(slot, "");
            nextStringSlot++;
            return slot;
        }

        /// <summary>
        /// Removing a number that is not present does nothing. After a release, a _Get on that
        /// number throws KeyNotFoundException.
        /// </summary>
        public void _ReleaseObject(int slot)
        {
            objectSlots.Remove(slot);
        }

        public void _ReleaseInt(int slot)
        {
            intSlots.Remove(slot);
        }

        public void _ReleaseSingle(int slot)
        {
            singleSlots.Remove(slot);
        }

        public void _ReleaseString(int slot)
        {
            stringSlots.Remove(slot);
        }

        public void _ReleaseBool(int slot)
        {
            boolSlots.Remove(slot);
        }

        public void _ReleaseByte(int slot)
        {
            byteSlots.Remove(slot);
        }

        /// <summary>
        /// The setters write through the indexer, so setting a released or never-reserved number
        /// creates the entry instead of failing.
        /// </summary>
        public void _SetBool(int slot, bool value)
        {
            boolSlots[slot] = value;
        }

        public void _SetByte(int slot, byte value)
        {
            byteSlots[slot] = value;
        }

        public void _SetInt(int slot, int value)
        {
            intSlots[slot] = value;
        }

        public void _SetObject(int slot, object value)
        {
            objectSlots[slot] = value;
        }

        public void _SetSingle(int slot, float value)
        {
            singleSlots[slot] = value;
        }

        public void _SetString(int slot, string value)
        {
            stringSlots[slot] = value;
        }

        /// <summary>
        /// The getters throw KeyNotFoundException for numbers that were never reserved or have been
        /// released.
        /// </summary>
        public object _GetObject(int slot)
        {
            return objectSlots[slot];
        }

        public int _GetInt(int slot)
        {
            return intSlots[slot];
        }

        public float _GetSingle(int slot)
        {
            return singleSlots[slot];
        }

        public string _GetString(int slot)
        {
            return stringSlots[slot];
        }

        public bool _GetBool(int slot)
        {
            return boolSlots[slot];
        }

        public byte _GetByte(int slot)
        {
            return byteSlots[slot];
        }

        public static Challenge Create()
        {
            return new Challenge();
        }

        /// <summary>
        /// These relay helpers use null-conditional invokes, so a step can raise an event that has
        /// no subscribers.
        /// </summary>
        public void _InvokeCharacterSay(Character character, string text, bool clear)
        {
            onCharacterSay?.Invoke(character, text, clear);
        }        

        public void _InvokeCharacterClear(Character character)
        {
            onCharacterClear?.Invoke(character);
        }

        public void _InvokeCompletionUpdated()
        {
            onCompletionUpdated?.Invoke();
        }

        public void _SetCondition(bool _condition)
        {
            condition = _condition;
        }

        public bool _GetCondition()
        {
            return condition;
        }

        /// <summary>
        /// Looks the tag up when the jump step runs, not when Goto is built, so an unknown tag
        /// surfaces as KeyNotFoundException from Run.
        /// </summary>
        public void _SetStepIndex(string tag)
        {
            stepIndex = tags[tag];
        }

        /// <summary>
        /// Used by the conditional jumps on their fall-through path, because Run does not advance
        /// past steps marked as jumps.
        /// </summary>
        public void _IncreaseStepIndex()
        {
            stepIndex++;
        }

        #endregion

        #region Procedural methods

        /// <summary>
        /// From here on each builder method appends one step that holds this challenge and its
        /// arguments, then returns the same instance so calls can chain. Nothing happens until Run
        /// performs the step. Slot arguments are numbers from the _Reserve methods.
        /// </summary>
        public Challenge SetInt(int intSlot, int intValue)
        {
            steps.Add(new SetInt
            { 
                challenge = this,
                intSlot = intSlot,
                value = intValue
            });
            return this;
        }

        public Challenge SetSingle(int singleSlot, float singleValue)
        {
            steps.Add(new SetSingle
            { 
                challenge = this,
                singleSlot = singleSlot,
                value = singleValue
            });
            return this;
        }

        public Challenge SetString(int stringSlot, string stringValue)
        {
            steps.Add(new SetString
            {
                challenge = this,
                stringSlot = stringSlot,
                value = stringValue
            });
            return this;
        }

        public Challenge SetBool(int boolSlot, bool boolValue)
        {
            steps.Add(new SetBool
            {
                challenge = this,
                boolSlot = boolSlot,
                value = boolValue
            });
            return this;
        }

        /// <summary>
        /// Leaves the step's string slot at -1, so the literal text is spoken; skipLine is stored
        /// as the step's clear flag.
        /// </summary>
        public Challenge Say(Character character, string text, bool skipLine = false)
        {
            steps.Add(new Say
            {
                challenge = this,
                character = character,
                text = text,
                clear = skipLine
            });
            return this;
        }

        /// <summary>
        /// The string is read from the slot when the step runs, so an earlier SetString in the same
        /// script decides what is said. A negative slot number makes the step use its text field,
        /// which this overload leaves null.
        /// </summary>
        public Challenge Say(Character character, int textStringSlot, bool skipLine = false)
        {
            steps.Add(new Say
            {
                challenge = this,
                character = character,
                textStringSlot = textStringSlot,
                clear = skipLine
            });
            return this;
        }

        public Challenge Clear(Character character)
        {
            steps.Add(new Clear
            {
                challenge = this,
                character = character
            });
            return this;
        }

        /// <summary>
        /// Element indexes are passed unchanged to the host's show, hide and rotation hooks.
        /// </summary>
        public Challenge ShowSpecialElement(int elementIndex)
        {
            steps.Add(new ShowSpecialElement
            {
                challenge = this,
                elementIndex = elementIndex
            });
            return this;
        }

        public Challenge HideSpecialElement(int elementIndex)
        {
            steps.Add(new HideSpecialElement
            {
                challenge = this,
                elementIndex = elementIndex
            });
            return this;
        }

        public Challenge SetSpecialElementRotation(int elementIndex, int rotation)
        {
            steps.Add(new SetSpecialElementRotation
            {
                challenge = this,
                elementIndex = elementIndex,
                rotation = rotation
            });
            return this;
        }

        /// <summary>
        /// The step sleeps the thread that calls Run, so events and hooks are not serviced by this
        /// loop until the sleep ends.
        /// </summary>
        public Challenge Wait(float seconds)
        {
            steps.Add(new Wait
            {
                challenge = this,
                time = seconds
            });
            return this;
        }

        /// <summary>
        /// The step is retried on every pass of Run until the host reports the button as pressed.
        /// </summary>
        public Challenge WaitForButton(ChallengeButton button)
        {
            steps.Add(new WaitForButton
            {
                challenge = this,
                button = button
            });
            return this;
        }

        /// <summary>
        /// The running total is capped rather than rejected: 0.9 plus 0.25 gives 1.0. A negative
        /// amount lowers it with no lower bound.
        /// </summary>
        public Challenge IncreaseCompletion(float amount)
        {
            steps.Add(new IncreaseCompletion
            {
                challenge = this,
                amount = amount
            });
            return this;
        }

        /// <summary>
        /// With no errorMessage, an exception from the action propagates out of Run. With a
        /// message, the right-hand character says it, and the run ends as failed.
        /// </summary>
        public Challenge Action(Action<Challenge> action, string errorMessage = null)
        {
            steps.Add(new Action
            {
                challenge = this,
                action = action,
                errorMessage = errorMessage
            });
            return this;
        }

        /// <summary>
        /// The predicate is evaluated when the step runs; on false the message is said and the run
        /// ends as failed, on true the script continues.
        /// </summary>
        public Challenge Require(Predicate<Challenge> predicate, string errorMessage)
        {
            steps.Add(new Require
            {
                challenge = this,
                predicate = predicate,
                errorMessage = errorMessage
            });
            return this;
        }

        /// <summary>
        /// Reads the failure message from a string slot when the check fails, so the script can
        /// build the message beforehand.
        /// </summary>
        public Challenge Require(Predicate<Challenge> predicate, int errorMessageSlot)
        {
            steps.Add(new Require
            {
                challenge = this,
                predicate = predicate,
                errorMessageSlot = errorMessageSlot
            });
            return this;
        }

        /// <summary>
        /// Stores the predicate's result as the shared condition for later GotoIfTrue or
        /// GotoIfFalse steps, without branching itself.
        /// </summary>
        public Challenge Check(Predicate<Challenge> predicate)
        {
            steps.Add(new Check{
                challenge=this,
                predicate = predicate
            });
            return this;
        }

        /// <summary>
        /// Records steps.Count, which is the index of the next step to be appended. For example,
        /// after two steps Tag("loop") maps to 2, so a later Goto("loop") lands on the third step.
        /// A repeated name throws ArgumentException from Dictionary.Add, and a tag recorded after
        /// the last step points past the end of the list.
        /// </summary>
        public Challenge Tag(string name)
        {
            tags.Add(name, steps.Count);
            return this;
        }

        /// <summary>
        /// Only the tag name is stored; it is resolved each time the step runs.
        /// </summary>
        public Challenge Goto(string tag)
        {
            steps.Add(new Goto
            {
                challenge = this,
                tag = tag
            });
            return this;
        }

        public Challenge GotoIfTrue(string tag)
        {
            steps.Add(new GotoIfTrue
            {
                challenge = this,
                tag = tag
            });
            return this;
        }

        public Challenge GotoIfFalse(string tag)
        {
            steps.Add(new GotoIfFalse
            {
                challenge = this,
                tag = tag
            });
            return this;
        }

        /// <summary>
        /// Marks success and stops Run; without a step that ends the run, Run eventually reads past
        /// the last step.
        /// </summary>
        public Challenge Finish()
        {
            steps.Add(new Finish
            {
                challenge = this
            });
            return this;
        }

        /// <summary>
        /// Executes the script on the calling thread and returns only when a step ends the run or
        /// an exception escapes. Example: for Say, WaitForButton, Finish, the index goes 0 to 1,
        /// stays at 1 while the button check keeps returning false, goes to 2 once it returns true,
        /// and Finish sets finished so the loop exits.
        /// </summary>
        public void Run()
        {
            state = ChallengeState.running;
            // Reset on every Run, so calling Run again replays the script from the first step; the
            // slot values and condition are not cleared.
            stepIndex = 0;
            while (state == ChallengeState.running)
            {
                // An index equal to steps.Count, reached by running off the end or by jumping to a
                // trailing tag, throws ArgumentOutOfRangeException.
                var step = steps[stepIndex];
                // A false return leaves the index unchanged, so the same step is performed again
                // on the next pass with no delay between passes.
                if(step.Perform())
                {
                    // Jump steps have already set the index themselves, and adding one here would
                    // skip their target.
                    if (!step.isJump)
                        stepIndex++;
                }
            }
        }

        /// <summary>
        /// The database and stream builders store the given slot numbers, names and strings in the
        /// step exactly as passed.
        /// </summary>
        public Challenge DocumentDatabaseConnectionOpen(int connectionSlot)
        {
            steps.Add(new DocumentDatabaseConnectionOpen
            {
                challenge = this,
                connectionSlot = connectionSlot
            });
            return this;
        }

        public Challenge DocumentDatabaseConnectionClose(int connectionSlot)
        {
            steps.Add(new DocumentDatabaseConnectionClose
            {
                challenge = this,
                connectionSlot = connectionSlot
            });
            return this;
        }

        /// <summary>
        /// The collection name and query text are stored as given; connectionSlot and resultSlot go
        /// to the matching step fields.
        /// </summary>
        public Challenge DocumentDatabaseFind(int connectionSlot, int resultSlot, string collection, string query)
        {
            steps.Add(new DocumentDatabaseFind
            {
                challenge = this,
                connectionSlot = connectionSlot,
                resultSlot = resultSlot,
                collection = collection,
                query = query
            });
            return this;
        }

        public Challenge DocumentDatabaseCreateCollection(int connectionSlot, string collection)
        {
            steps.Add(new DocumentDatabaseCreateCollection
            {
                challenge = this,
                connectionSlot = connectionSlot,
                collection = collection
            });
            return this;
        }

        public Challenge DocumentDatabaseDeleteCollection(int connectionSlot, string collection)
        {
            steps.Add(new DocumentDatabaseDeleteCollection
            {
                challenge = this,
                connectionSlot = connectionSlot,
                collection = collection
            });
            return this;
        }

        public Challenge StreamOpenInput(int streamSlot, string errorMessage)
        {
            steps.Add(new StreamOpenInput
            {
                challenge = this,
                streamSlot = streamSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge StreamOpenOutput(int streamSlot, string errorMessage)
        {
            steps.Add(new StreamOpenOutput
            {
                challenge = this,
                streamSlot = streamSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge StreamWriteASCIIString(int streamSlot, int stringSlot, string errorMessage)
        {
            steps.Add(new StreamWriteASCIIString
            {
                challenge = this,
                streamSlot = streamSlot,
                stringSlot = stringSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge StreamWriteSingle(int streamSlot, int singleSlot, string errorMessage)
        {
            steps.Add(new StreamWriteSingle
            {
                challenge = this,
                streamSlot = streamSlot,
                singleSlot = singleSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge StreamWriteInt(int streamSlot, int intSlot, string errorMessage)
        {
            steps.Add(new StreamWriteInt
            {
                challenge = this,
                streamSlot = streamSlot,
                intSlot = intSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge StreamWriteBool(int streamSlot, int boolSlot, string errorMessage)
        {
            steps.Add(new StreamWriteBool
            {
                challenge = this,
                streamSlot = streamSlot,
                boolSlot = boolSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        /// <summary>
        /// Takes a third slot number, lengthSlot, in addition to the stream and string slots.
        /// </summary>
        public Challenge StreamReadASCIIString(int streamSlot, int stringSlot, int lengthSlot, string errorMessage)
        {
            steps.Add(new StreamReadASCIIString
            {
                challenge = this,
                streamSlot = streamSlot,
                stringSlot = stringSlot,
                lengthSlot = lengthSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge StreamReadSingle(int streamSlot, int singleSlot, string errorMessage)
        {
            steps.Add(new StreamReadSingle
            {
                challenge = this,
                streamSlot = streamSlot,
                singleSlot = singleSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge StreamReadInt(int streamSlot, int intSlot, string errorMessage)
        {
            steps.Add(new StreamReadInt
            {
                challenge = this,
                streamSlot = streamSlot,
                intSlot = intSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge StreamReadBool(int streamSlot, int boolSlot, string errorMessage)
        {
            steps.Add(new StreamReadBool
            {
                challenge = this,
                streamSlot = streamSlot,
                boolSlot = boolSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge StreamClose(int streamSlot)
        {
            steps.Add(new StreamClose
            {
                challenge = this,
                streamSlot = streamSlot
            });
            return this;
        }

        /// <summary>
        /// The encoding object is stored on the step as passed, here and in StreamReaderOpen.
        /// </summary>
        public Challenge StreamWriterOpen(int writerSlot, System.Text.Encoding encoding, string errorMessage)
        {
            steps.Add(new StreamWriterOpen
            {
                challenge = this,
                writerSlot = writerSlot,
                encoding = encoding,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge StreamWriterWriteLine(int writerSlot, int stringSlot, string errorMessage)
        {
            steps.Add(new StreamWriterWriteLine
            {
                challenge = this,
                writerSlot = writerSlot,
                stringSlot = stringSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge StreamWriterClose(int writerSlot)
        {
            steps.Add(new StreamWriterClose
            {
                challenge = this,
                writerSlot = writerSlot
            });
            return this;
        }

        public Challenge StreamReaderOpen(int readerSlot, System.Text.Encoding encoding, string errorMessage)
        {
            steps.Add(new StreamReaderOpen
            {
                challenge = this,
                readerSlot = readerSlot,
                encoding = encoding,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge StreamReaderReadLine(int readerSlot, int stringSlot, string errorMessage)
        {
            steps.Add(new StreamReaderReadLine
            {
                challenge = this,
                readerSlot = readerSlot,
                stringSlot = stringSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge StreamReaderClose(int readerSlot)
        {
            steps.Add(new StreamReaderClose
            {
                challenge = this,
                readerSlot = readerSlot
            });
            return this;
        }

        public Challenge RelationalDatabaseConnectionOpen(int connectionSlot)
        {
            steps.Add(new RelationalDatabaseConnectionOpen
            {
                challenge = this,
                connectionSlot = connectionSlot
            });
            return this;
        }

        public Challenge RelationalDatabaseConnectionClose(int connectionSlot)
        {
            steps.Add(new RelationalDatabaseConnectionClose
            {
                challenge = this,
                connectionSlot = connectionSlot
            });
            return this;
        }

        public Challenge RelationalDatabaseQueryOpen(int connectionSlot, int resultSlot, string query)
        {
            steps.Add(new RelationalDatabaseQueryOpen
            {
                challenge = this,
                connectionSlot = connectionSlot,
                resultSlot = resultSlot,
                query = query
            });
            return this;
        }

        public Challenge RelationalDatabaseQueryClose(int resultSlot)
        {
            steps.Add(new RelationalDatabaseQueryClose
            {
                challenge = this,
                resultSlot = resultSlot
            });
            return this;
        }

        public Challenge RelationalDatabaseNonQuery(int connectionSlot, string sql)
        {
            steps.Add(new RelationalDatabaseNonQuery
            {
                challenge = this,
                connectionSlot = connectionSlot,
                sql = sql
            });
            return this;
        }

        /// <summary>
        /// Note the order: the address slot comes before the port slot in the parameters, while the
        /// initializer sets the port first; each value still reaches the field with the same name.
        /// </summary>
        public Challenge SocketOpenServer(int socketSlot, int addressSlot, int portSlot)
        {
            steps.Add(new SocketOpenServer
            {
                challenge = this,
                socketSlot = socketSlot,
                portSlot = portSlot,
                addressSlot = addressSlot
            });
            return this;
        }

        /// <summary>
        /// serviceSlot is stored as serviceSocketSlot and serverSlot as serverSocketSlot.
        /// </summary>
        public Challenge SocketAccept(int serviceSlot, int serverSlot)
        {
            steps.Add(new SocketAccept
            {
                challenge = this,
                serviceSocketSlot = serviceSlot,
                serverSocketSlot = serverSlot
            });
            return this;
        }

        public Challenge SocketConnect(int socketSlot, int serverAddressSlot, int serverPortSlot, string errorMessage)
        {
            steps.Add(new SocketConnect
            {
                challenge = this,
                socketSlot = socketSlot,
                serverAddressSlot = serverAddressSlot,
                serverPortSlot = serverPortSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge SocketClose(int socketSlot)
        {
            steps.Add(new SocketClose
            {
                challenge = this,
                socketSlot = socketSlot
            });
            return this;
        }

        /// <summary>
        /// The socket send and receive builders take the value slot first and the socket slot
        /// second, the reverse of the stream builders, which take the stream slot first.
        /// </summary>
        public Challenge SocketReceiveByte(int byteSlot, int socketSlot, string errorMessage)
        {
            steps.Add(new SocketReceiveByte
            {
                challenge = this,
                byteSlot = byteSlot,
                socketSlot = socketSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge SocketReceiveInt(int intSlot, int socketSlot, string errorMessage)
        {
            steps.Add(new SocketReceiveInt
            {
                challenge = this,
                intSlot = intSlot,
                socketSlot = socketSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge SocketReceiveSingle(int singleSlot, int socketSlot, string errorMessage)
        {
            steps.Add(new SocketReceiveSingle
            {
                challenge = this,
                singleSlot = singleSlot,
                socketSlot = socketSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge SocketSendByte(int byteSlot, int socketSlot, string errorMessage)
        {
            steps.Add(new SocketSendByte
            {
                challenge = this,
                byteSlot = byteSlot,
                socketSlot = socketSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge SocketSendInt(int intSlot, int socketSlot, string errorMessage)
        {
            steps.Add(new SocketSendInt
            {
                challenge = this,
                intSlot = intSlot,
                socketSlot = socketSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge SocketSendSingle(int singleSlot, int socketSlot, string errorMessage)
        {
            steps.Add(new SocketSendSingle
            {
                challenge = this,
                singleSlot = singleSlot,
                socketSlot = socketSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge SocketSendAsciiString(int stringSlot, int socketSlot, string errorMessage)
        {
            steps.Add(new SocketSendAsciiString
            {
                challenge = this,
                stringSlot = stringSlot,
                socketSlot = socketSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        /// <summary>
        /// Reader and writer each get their own slot and encoding; all four slot numbers and both
        /// encodings are copied to the step.
        /// </summary>
        public Challenge SocketOpenReaderAndWriter(int socketSlot, int socketStreamSlot, int socketReaderSlot, System.Text.Encoding encodingReader, int socketWriterSlot, System.Text.Encoding encodingWriter)
        {
            steps.Add(new SocketOpenReaderAndWriter
            {
                challenge = this,
                socketSlot = socketSlot,
                socketStreamSlot = socketStreamSlot,
                socketReaderSlot = socketReaderSlot,
                socketWriterSlot = socketWriterSlot,
                encodingReader = encodingReader,
                encodingWriter = encodingWriter
            });
            return this;
        }

        /// <summary>
        /// Parameters are given in stream, reader, writer order and stored in the fields with the
        /// socket prefix.
        /// </summary>
        public Challenge SocketCloseReaderAndWriter(int streamSlot, int readerSlot, int writerSlot)
        {
            steps.Add(new SocketCloseReaderAndWriter
            {
                challenge = this,
                socketReaderSlot = readerSlot,
                socketWriterSlot = writerSlot,
                socketStreamSlot = streamSlot
            });
            return this;
        }

        public Challenge SocketReaderReadLine(int socketReaderSlot, int stringSlot, string errorMessage)
        {
            steps.Add(new SocketReaderReadLine
            {
                challenge = this,
                socketReaderSlot = socketReaderSlot,
                stringSlot = stringSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        public Challenge SocketWriterWriteLine(int socketWriterSlot, int stringSlot, string errorMessage)
        {
            steps.Add(new SocketWriterWriteLine
            {
                challenge = this,
                socketWriterSlot = socketWriterSlot,
                stringSlot = stringSlot,
                errorMessage = errorMessage
            });
            return this;
        }

        #endregion
    }
}
