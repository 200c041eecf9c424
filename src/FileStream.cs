using System.IO;
using System.Text;

namespace DataTrek
{
    /// <summary>
    /// Da al sistema a todos los efectos para conseguir las secuencias de entrada.
    /// </summary>
    /// <remarks>Si no se puede abrir da un error y cancela el reto.</remarks>
    public class StreamOpenInput : ChallengeStep
    {
        public int streamSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            string filename = null;
            bool error = false;

            // A null file name means the player chose no file.
            filename = challenge.chooseInputStreamFunc();

            if (filename == null)
            {
                error = true;
            }
            else
            {
                // A missing file only sets the flag. The open below still runs and throws, and the
                // catch turns that into the same error.
                if (!File.Exists(filename))
                {
                    error = true;
                }
            }
                
            try
            {
                // With a null file name the constructor throws, which lands in the catch. Every
                // error path shares one handler.
                FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read);

                challenge._SetObject(streamSlot, stream);
                // The dispose action is registered only when the open succeeds, so a failed open
                // registers nothing.
                challenge._AddDisposeAction(() => { stream.Dispose(); });
            }
            catch (System.Exception)
            {
                error = true;
            }

            if (error == true)
            {
                // These are expected player-side errors, so they end the mission as failed rather
                // than as an error.
                challenge._InvokeCharacterSay(Character.right, errorMessage, true);
                challenge.state = ChallengeState.finished;
                challenge.result = ChallengeResult.failed;
            }

            return true;
        }
    }

    /// <summary>
    /// Da al sistema a todos los efectos para conseguir las secuencias de salida.
    /// </summary>
    /// <remarks>Si no se puede abrir da un error y cancela el reto.</remarks>
    public class StreamOpenOutput : ChallengeStep
    {
        public int streamSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            string filename = null;
            bool error = false;

            filename = challenge.chooseOutputStreamFunc();

            // There is no existence check, since FileMode.Create makes the file or truncates an
            // existing one.
            if (filename == null)
            {
                error = true;
            }
                
            try
            {
                FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write);

                challenge._SetObject(streamSlot, stream);
                challenge._AddDisposeAction(() => { stream.Dispose(); });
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

    /* Escritura --------------------------------------------- */

    /// <summary>
    /// Escribe de forma segura una cadena ASCII en un stream ya abierto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class StreamWriteASCIIString : ChallengeStep
    {
        public int stringSlot = 0;
        public int streamSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            bool error = false;

            try
            {
                FileStream stream = (FileStream)challenge._GetObject(streamSlot);
                // Characters outside ASCII are encoded as '?'. No length is written, so the reader
                // must already know the byte count.
                byte[] bytes = Encoding.ASCII.GetBytes(challenge._GetString(stringSlot));

                stream.Write(bytes, 0, bytes.Length);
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
    /// Escribe de forma segura un número de 32 bits en un stream ya abierto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class StreamWriteSingle : ChallengeStep
    {
        public int singleSlot = 0;
        public int streamSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            bool error = false;

            try
            {
                FileStream stream = (FileStream)challenge._GetObject(streamSlot);
                // Writes 4 bytes in machine byte order, little-endian on the usual platforms. 1.0f
                // becomes 00 00 80 3F.
                byte[] bytes = System.BitConverter.GetBytes(challenge._GetSingle(singleSlot));

                stream.Write(bytes, 0, bytes.Length);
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
    /// Escribe de forma segura un número de 32 bits en un stream ya abierto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class StreamWriteInt : ChallengeStep
    {
        public int intSlot = 0;
        public int streamSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            bool error = false;

            try
            {
                FileStream stream = (FileStream)challenge._GetObject(streamSlot);
                // Writes 4 bytes in machine order, so 1 becomes 01 00 00 00.
                byte[] bytes = System.BitConverter.GetBytes(challenge._GetInt(intSlot));

                stream.Write(bytes, 0, bytes.Length);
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
    /// Escribe de forma segura un número booleano en un stream ya abierto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class StreamWriteBool : ChallengeStep
    {
        public int boolSlot = 0;
        public int streamSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            bool error = false;

            try
            {
                FileStream stream = (FileStream)challenge._GetObject(streamSlot);
                // A bool is written as a single byte, 1 for true and 0 for false. StreamReadBool
                // reads exactly 1 byte to match.
                byte[] bytes = System.BitConverter.GetBytes(challenge._GetBool(boolSlot));

                stream.Write(bytes, 0, bytes.Length);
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

    /* Lectura ----------------------------------------------- */

    /// <summary>
    /// Lee de forma segura una cadena ASCII de un stream ya abierto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class StreamReadASCIIString : ChallengeStep
    {
        public int stringSlot = 0;
        public int lengthSlot = 0;
        public int streamSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            bool error = false;

            try
            {
                FileStream stream = (FileStream)challenge._GetObject(streamSlot);
                // The length comes from another slot. A negative value throws and is reported as
                // an error. A length of 0 stores an empty string.
                byte[] bytes = new byte[challenge._GetInt(lengthSlot)];

                // A short read or end of file throws, and is reported as an error.
                stream.ReadExactly(bytes, 0, bytes.Length);
                string value = Encoding.ASCII.GetString(bytes);
                challenge._SetString(stringSlot, value);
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
    /// Lee de forma segura un número de 32 bits de un stream ya abierto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class StreamReadSingle : ChallengeStep
    {
        public int singleSlot = 0;
        public int streamSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            bool error = false;

            try
            {
                FileStream stream = (FileStream)challenge._GetObject(streamSlot);
                // The width must match StreamWriteSingle: 4 bytes.
                byte[] bytes = new byte[4];

                // Fewer than 4 bytes left throws, and is reported as an error.
                stream.ReadExactly(bytes, 0, bytes.Length);
                float value = System.BitConverter.ToSingle(bytes, 0);
                challenge._SetSingle(singleSlot, value);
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
    /// Lee de forma segura un número entero de 32 bits de un stream ya abierto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class StreamReadInt : ChallengeStep
    {
        public int intSlot = 0;
        public int streamSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            bool error = false;

            try
            {
                FileStream stream = (FileStream)challenge._GetObject(streamSlot);
                byte[] bytes = new byte[4];

                // Fewer than 4 bytes left throws, and is reported as an error.
                stream.ReadExactly(bytes, 0, bytes.Length);
                int value = System.BitConverter.ToInt32(bytes, 0);
                challenge._SetInt(intSlot, value);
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
    /// Lee de forma segura un número booleano de un stream ya abierto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class StreamReadBool : ChallengeStep
    {
        public int boolSlot = 0;
        public int streamSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            bool error = false;

            try
            {
                FileStream stream = (FileStream)challenge._GetObject(streamSlot);
                byte[] bytes = new byte[1];

                // At end of file this throws, and is reported as an error.
                stream.ReadExactly(bytes, 0, bytes.Length);
                // Any byte other than zero reads as true.
                bool value = System.BitConverter.ToBoolean(bytes, 0);
                challenge._SetBool(boolSlot, value);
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
    public class StreamClose : ChallengeStep
    {
        /// <summary>
        /// Expects streamSlot to hold a FileStream. The registered dispose action still runs later
        /// on the stream that is already closed.
        /// </summary>
        public int streamSlot = 0;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            FileStream stream = (FileStream)challenge._GetObject(streamSlot);
            // Nothing here catches an error, so a wrong or empty slot throws out of Perform.
            stream.Close();
            return true;
        }
    }
}
