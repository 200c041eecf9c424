using System.IO;
using System.Text;

namespace DataTrek
{
    /// <summary>
    /// Da al sistema a todos los efectos para conseguir los lectores.
    /// </summary>
    /// <remarks>Si no se puede abrir da un error y cancela el reto.</remarks>
    public class StreamReaderOpen : ChallengeStep
    {
        public int readerSlot = 0;
        public Encoding encoding;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            string filename = null;
            bool error = false;

            filename = challenge.chooseInputStreamFunc();

            if (filename == null)
            {
                error = true;
            }

            try
            {
                // A null file name makes this throw, so the null check and the catch end up
                // reporting the same error.
                FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                // A null encoding makes the constructor throw, and the FileStream opened above
                // then stays undisposed.
                StreamReader reader = new StreamReader(fileStream, encoding);
                
                challenge._SetObject(readerSlot, reader);
                challenge._AddDisposeAction(() => {reader.Dispose(); });
            }
            catch (System.Exception)
            {
                error = true;
            }

            if (error == true)
            {
                challenge._InvokeCharacterSay(Character.right, errorMessage, true);
                challenge.state = ChallengeState.finished;
                challenge.result = ChallengeResult.failed;
            }

            return true;
        }
    }

    /// <summary>
    /// Lee de forma segura una cadena de texto en un lector ya abierto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class StreamReaderReadLine : ChallengeStep
    {
        public int readerSlot = 0;
        public int stringSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            bool error = false;

            try
            {
                StreamReader reader = (StreamReader)challenge._GetObject(readerSlot);
                // ReadLine returns null at end of file, which is this step's error: the file has
                // fewer lines than the mission reads.
                string text = reader.ReadLine();
                
                challenge._SetString(stringSlot, text);
                error = text == null;
            }
            catch (System.Exception)
            {
                error = true;
            }

            if (error)
            {
                challenge._InvokeCharacterSay(Character.right, errorMessage, true);
                challenge.state = ChallengeState.finished;
                challenge.result = ChallengeResult.failed;
            }

            return true;
        }
    }

    /// <summary>
    /// Cierra un lector ya abierto.
    /// </summary>
    public class StreamReaderClose : ChallengeStep
    {
        public int readerSlot = 0;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            // Closing the reader also closes its FileStream. Nothing here catches an error.
            StreamReader reader = (StreamReader)challenge._GetObject(readerSlot);
            reader.Close();
            return true;
        }
    }
}
