using System.IO;
using System.Text;

namespace DataTrek
{
    /// <summary>
    /// Da al sistema a todos los efectos para conseguir los escritores.
    /// </summary>
    /// <remarks>Si no se puede abrir da un error y cancela el reto.</remarks>
    public class StreamWriterOpen : ChallengeStep
    {
        public int writerSlot = 0;
        public Encoding encoding;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            string filename = null;
            bool error = false;

            filename = challenge.chooseOutputStreamFunc();

            if (filename == null)
            {
                error = true;
            }
                
            try
            {
                // An existing file is truncated. If the StreamWriter constructor throws, for
                // example because encoding is null, the FileStream is never disposed.
                FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write);
                StreamWriter writer = new StreamWriter(fileStream, encoding);
                // AutoFlush already sends every write to disk, so the Flush in
                // StreamWriterWriteLine is redundant but harmless.
                writer.AutoFlush = true;

                challenge._SetObject(writerSlot, writer);
                // Disposing the writer also closes the underlying FileStream.
                challenge._AddDisposeAction(() => { writer.Dispose(); });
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
    /// Escribe de forma segura una cadena de texto en un escritor ya abierto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class StreamWriterWriteLine : ChallengeStep
    {
        public int writerSlot = 0;
        public int stringSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            bool error = false;

            try
            {
                StreamWriter writer = (StreamWriter)challenge._GetObject(writerSlot);
                string text = challenge._GetString(stringSlot);

                // A null string writes just a line break.
                writer.WriteLine(text);
                writer.Flush();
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
    /// Cierra un stream ya abierto.
    /// </summary>
    public class StreamWriterClose : ChallengeStep
    {
        public int writerSlot = 0;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            StreamWriter writer = (StreamWriter)challenge._GetObject(writerSlot);
            // Closing the writer closes its FileStream. The dispose action registered at open time
            // still runs afterwards.
            writer.Close();
            return true;
        }
    }
}
