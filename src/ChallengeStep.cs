/*
 * Defines the step types that Challenge's builder appends and its Run loop performs. Each step
 * keeps a reference to its challenge plus its own arguments; Perform returns true when the step is
 * done and false to be performed again on the next pass. Value steps write slots, screen steps
 * call the challenge's hooks or events, Require, Action and Finish end a run by setting state and
 * result, and the three jump steps set isJump so that they move the step index themselves.
 */
using System;

namespace DataTrek
{
    public abstract class ChallengeStep
    {
        /// <summary>
        /// When this is true, Run does not advance the index after Perform; the three Goto step
        /// types set it in their constructors.
        /// </summary>
        public bool isJump = false;
        public Challenge challenge;

        public abstract bool Perform();
    }

    public class SetInt : ChallengeStep
    {
        public int intSlot;
        public int value;

        public override bool Perform()
        {
            challenge._SetInt(intSlot, value);
            return true;
        }
    }

    public class SetSingle : ChallengeStep
    {
        public int singleSlot;
        public float value;

        public override bool Perform()
        {
            challenge._SetSingle(singleSlot, value);
            return true;
        }
    }

    public class SetString : ChallengeStep
    {
        public int stringSlot;
        public string value;

        public override bool Perform()
        {
            challenge._SetString(stringSlot, value);
            return true;
        }
    }

    public class SetBool : ChallengeStep
    {
        public int boolSlot;
        public bool value;

        public override bool Perform()
        {
            challenge._SetBool(boolSlot, value);
            return true;
        }
    }

    public class Say : ChallengeStep
    {
        public Character character;
        public string text;
        /// <summary>
        /// -1 means use the literal text; any slot number of 0 or more takes precedence over text.
        /// </summary>
        public int textStringSlot = -1;
        public bool clear;
        public override bool Perform()
        {
            string _text = (textStringSlot >= 0) ? 
                challenge._GetString(textStringSlot) : 
                text;
            challenge._InvokeCharacterSay(character, _text, clear);
            return true;
        }
    }

    public class Clear : ChallengeStep
    {
        public Character character;
        public string text;
        public bool clear;
        public override bool Perform()
        {
            challenge._InvokeCharacterClear(character);
            return true;
        }
    }

    public class ShowSpecialElement : ChallengeStep
    {
        public int elementIndex;

        public override bool Perform()
        {
            challenge.showSpecialElementAction?.Invoke(elementIndex);
            return true;
        }
    }

    public class HideSpecialElement : ChallengeStep
    {
        public int elementIndex;

        public override bool Perform()
        {
            challenge.hideSpecialElementAction?.Invoke(elementIndex);
            return true;
        }
    }

    public class SetSpecialElementRotation : ChallengeStep
    {
        public int elementIndex;
        public int rotation;

        public override bool Perform()
        {
            challenge.setSpecialElementRotation?.Invoke(elementIndex, rotation);
            return true;
        }
    }

    public class Wait : ChallengeStep
    {
        public float time;

        public override bool Perform()
        {
            // The product is truncated to whole milliseconds: 0.25 s sleeps 250 ms, and 0.0005 s
            // sleeps 0 ms.
            System.Threading.Thread.Sleep((int)(time * 1000));
            return true;
        }
    }

    public class WaitForButton : ChallengeStep
    {
        public ChallengeButton button;

        public override bool Perform()
        {
            challenge.showButtonAction?.Invoke(button, true);
            // Comparing with true treats a null check function as not pressed, because the
            // null-conditional result is then null.
            if (true == challenge.checkButtonPressedFunc?.Invoke(button))
            {
                challenge.showButtonAction?.Invoke(button, false);
                return true;
            }
            return false;
        }
    }

    public class IncreaseCompletion : ChallengeStep
    {
        public float amount;

        public override bool Perform()
        {
            challenge.completion += amount;
            // Only the upper bound is enforced; the event fires even when the cap leaves the value
            // unchanged.
            if (challenge.completion >= 1.0f)
                challenge.completion = 1.0f;
            challenge._InvokeCompletionUpdated();
            return true;
        }
    }

    public class Action : ChallengeStep
    {
        public Action<Challenge> action;
        public string errorMessage;

        public override bool Perform()
        {
            try
            {
                action.Invoke(challenge);
            }
            catch(Exception exception)
            {
                // After a handled failure the method still returns true; Run advances the index
                // but then exits because the state is finished.
                if(errorMessage != null)
                {
                    challenge._InvokeCharacterSay(Character.right, errorMessage, true);
                    challenge.state = ChallengeState.finished;
                    challenge.result = ChallengeResult.failed;
                }
                else
                {
                    throw exception;
                }
            }
            return true;
        }
    }

    public class Check : ChallengeStep
    {
        public Predicate<Challenge> predicate;

        public override bool Perform()
        {
            // An exception from the predicate is not caught here and propagates out of Run.
            challenge._SetCondition(predicate(challenge));
            return true;
        }
    }

    public class Require : ChallengeStep
    {
        public Predicate<Challenge> predicate;
        public string errorMessage;
        public int errorMessageSlot = -1;

        public override bool Perform()
        {
            if (!predicate(challenge))
            {
                string _errorMessage;
                // A slot number of 0 or more takes precedence over the literal message.
                if(errorMessageSlot >= 0)
                {
                    _errorMessage = challenge._GetString(errorMessageSlot);
                }
                else
                {
                    _errorMessage = errorMessage;
                }
                challenge._InvokeCharacterSay(Character.right, _errorMessage, true);
                challenge.result = ChallengeResult.failed;
                challenge.state = ChallengeState.finished;
            }
            return true;
        }
    }

    public class GotoIfTrue : ChallengeStep
    {
        public string tag;
        public GotoIfTrue()
        {
            isJump = true;
        }
        public override bool Perform()
        {
            // The false path advances the index itself, because Run skips its own increment for
            // jump steps.
            if (challenge._GetCondition())
                challenge._SetStepIndex(tag);
            else
                challenge._IncreaseStepIndex();
            return true;
        }
    }

    public class GotoIfFalse : ChallengeStep
    {
        public string tag;
        public GotoIfFalse()
        {
            isJump = true;
        }
        public override bool Perform()
        {
            if (!challenge._GetCondition())
                challenge._SetStepIndex(tag);
            else
                challenge._IncreaseStepIndex();
            return true;
        }
    }

    public class Goto : ChallengeStep
    {
        public string tag;
        public Goto()
        {
            isJump = true;
        }
        public override bool Perform()
        {
            challenge._SetStepIndex(tag);
            return true;
        }
    }

    public class Finish : ChallengeStep
    {
        public override bool Perform()
        {
            // Always succeeds; the result is set before the state, and Run exits after this step
            // returns.
            challenge.result = ChallengeResult.success;
            challenge.state = ChallengeState.finished;
            return true;
        }
    }
}
