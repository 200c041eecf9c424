using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DataTrek
{
    /// <summary>
    /// Shared by the socket steps below.
    /// </summary>
    static class SocketStep
    {
        /// <summary>
        /// Ends the challenge as failed with the step's message, as the stream steps do with the
        /// player's errors.
        /// </summary>
        public static void Fail(Challenge challenge, string errorMessage)
        {
            challenge._InvokeCharacterSay(Character.right, errorMessage, true);
            challenge.state = ChallengeState.finished;
            challenge.result = ChallengeResult.failed;
        }

        /// <summary>
        /// Reads until all the bytes have arrived. A connection closed before that is an error,
        /// not a zero value.
        /// </summary>
        public static byte[] Receive(Socket socket, int count)
        {
            byte[] bytes = new byte[count];
            int received = 0;
            while (received < count)
            {
                int read = socket.Receive(bytes, received, count - received, SocketFlags.None);
                if (read == 0)
                    throw new IOException("La conexión se ha cerrado");
                received += read;
            }
            return bytes;
        }

        public static void Send(Challenge challenge, int socketSlot, byte[] bytes)
        {
            Socket socket = (Socket)challenge._GetObject(socketSlot);
            socket.Send(bytes);
        }
    }

    /// <summary>
    /// Abre un datapuerto a la espera de conexiones.
    /// </summary>
    public class SocketOpenServer : ChallengeStep
    {
        public int socketSlot = 0;
        public int addressSlot = 0;
        public int portSlot = 0;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            IPAddress address = IPAddress.Parse(challenge._GetString(addressSlot));
            Socket server = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            // A failed mission skips the closes, so the listener is also closed on dispose, or
            // the next mission could not open the same port.
            challenge._AddDisposeAction(() => { server.Close(); });
            server.Bind(new IPEndPoint(address, challenge._GetInt(portSlot)));
            server.Listen(1);

            challenge._SetObject(socketSlot, server);
            return true;
        }
    }

    /// <summary>
    /// Espera a que el jugador se conecte a un datapuerto abierto.
    /// </summary>
    public class SocketAccept : ChallengeStep
    {
        public int serviceSocketSlot = 0;
        public int serverSocketSlot = 0;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            Socket server = (Socket)challenge._GetObject(serverSocketSlot);
            // Blocks until the player's program connects.
            Socket service = server.Accept();

            challenge._SetObject(serviceSocketSlot, service);
            challenge._AddDisposeAction(() => { service.Close(); });
            return true;
        }
    }

    /// <summary>
    /// Se conecta al datapuerto del jugador.
    /// </summary>
    /// <remarks>Si no se puede conectar da un error y cancela el reto.</remarks>
    public class SocketConnect : ChallengeStep
    {
        public int socketSlot = 0;
        public int serverAddressSlot = 0;
        public int serverPortSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            try
            {
                IPAddress address = IPAddress.Parse(challenge._GetString(serverAddressSlot));
                Socket socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                challenge._AddDisposeAction(() => { socket.Close(); });
                // One attempt: the player was told to have the port open before [READY].
                socket.Connect(address, challenge._GetInt(serverPortSlot));
                challenge._SetObject(socketSlot, socket);
            }
            catch (System.Exception)
            {
                SocketStep.Fail(challenge, errorMessage);
            }

            return true;
        }
    }

    /// <summary>
    /// Cierra un datapuerto, tanto si escucha como si está conectado.
    /// </summary>
    public class SocketClose : ChallengeStep
    {
        public int socketSlot = 0;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            Socket socket = (Socket)challenge._GetObject(socketSlot);
            socket.Close();
            return true;
        }
    }

    /* Lectura ----------------------------------------------- */

    /// <summary>
    /// Recibe de forma segura un byte por un datapuerto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class SocketReceiveByte : ChallengeStep
    {
        public int byteSlot = 0;
        public int socketSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            try
            {
                Socket socket = (Socket)challenge._GetObject(socketSlot);
                challenge._SetByte(byteSlot, SocketStep.Receive(socket, 1)[0]);
            }
            catch (System.Exception)
            {
                SocketStep.Fail(challenge, errorMessage);
            }

            return true;
        }
    }

    /// <summary>
    /// Recibe de forma segura un entero de 32 bits por un datapuerto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class SocketReceiveInt : ChallengeStep
    {
        public int intSlot = 0;
        public int socketSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            try
            {
                Socket socket = (Socket)challenge._GetObject(socketSlot);
                // 4 bytes in machine order, as StreamReadInt reads them.
                challenge._SetInt(intSlot, System.BitConverter.ToInt32(SocketStep.Receive(socket, 4), 0));
            }
            catch (System.Exception)
            {
                SocketStep.Fail(challenge, errorMessage);
            }

            return true;
        }
    }

    /// <summary>
    /// Recibe de forma segura un número de 32 bits con decimales por un datapuerto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class SocketReceiveSingle : ChallengeStep
    {
        public int singleSlot = 0;
        public int socketSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            try
            {
                Socket socket = (Socket)challenge._GetObject(socketSlot);
                challenge._SetSingle(singleSlot, System.BitConverter.ToSingle(SocketStep.Receive(socket, 4), 0));
            }
            catch (System.Exception)
            {
                SocketStep.Fail(challenge, errorMessage);
            }

            return true;
        }
    }

    /* Escritura --------------------------------------------- */

    /// <summary>
    /// Envía de forma segura un byte por un datapuerto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class SocketSendByte : ChallengeStep
    {
        public int byteSlot = 0;
        public int socketSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            try
            {
                SocketStep.Send(challenge, socketSlot, new byte[] { challenge._GetByte(byteSlot) });
            }
            catch (System.Exception)
            {
                SocketStep.Fail(challenge, errorMessage);
            }

            return true;
        }
    }

    /// <summary>
    /// Envía de forma segura un entero de 32 bits por un datapuerto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class SocketSendInt : ChallengeStep
    {
        public int intSlot = 0;
        public int socketSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            try
            {
                // 4 bytes in machine order, so 4 becomes 04 00 00 00.
                SocketStep.Send(challenge, socketSlot, System.BitConverter.GetBytes(challenge._GetInt(intSlot)));
            }
            catch (System.Exception)
            {
                SocketStep.Fail(challenge, errorMessage);
            }

            return true;
        }
    }

    /// <summary>
    /// Envía de forma segura un número de 32 bits con decimales por un datapuerto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class SocketSendSingle : ChallengeStep
    {
        public int singleSlot = 0;
        public int socketSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            try
            {
                SocketStep.Send(challenge, socketSlot, System.BitConverter.GetBytes(challenge._GetSingle(singleSlot)));
            }
            catch (System.Exception)
            {
                SocketStep.Fail(challenge, errorMessage);
            }

            return true;
        }
    }

    /// <summary>
    /// Envía de forma segura una cadena ASCII por un datapuerto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class SocketSendAsciiString : ChallengeStep
    {
        public int stringSlot = 0;
        public int socketSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            try
            {
                // No length and no terminator: the mission sends those itself.
                SocketStep.Send(challenge, socketSlot, Encoding.ASCII.GetBytes(challenge._GetString(stringSlot)));
            }
            catch (System.Exception)
            {
                SocketStep.Fail(challenge, errorMessage);
            }

            return true;
        }
    }

    /* Texto ------------------------------------------------- */

    /// <summary>
    /// Abre un lector y un escritor de texto sobre un datapuerto conectado.
    /// </summary>
    public class SocketOpenReaderAndWriter : ChallengeStep
    {
        public int socketSlot = 0;
        public int socketStreamSlot = 0;
        public int socketReaderSlot = 0;
        public int socketWriterSlot = 0;
        public Encoding encodingReader;
        public Encoding encodingWriter;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            Socket socket = (Socket)challenge._GetObject(socketSlot);
            NetworkStream stream = new NetworkStream(socket);
            StreamReader reader = new StreamReader(stream, encodingReader);
            // Every line goes out at once: the missions write and then wait for the reply.
            StreamWriter writer = new StreamWriter(stream, encodingWriter);
            writer.AutoFlush = true;

            challenge._SetObject(socketStreamSlot, stream);
            challenge._SetObject(socketReaderSlot, reader);
            challenge._SetObject(socketWriterSlot, writer);
            challenge._AddDisposeAction(() => { stream.Dispose(); });
            return true;
        }
    }

    /// <summary>
    /// Lee de forma segura una línea de texto de un datapuerto.
    /// </summary>
    /// <remarks>Si hay problemas, o el jugador ha cerrado la conexión, da error.</remarks>
    public class SocketReaderReadLine : ChallengeStep
    {
        public int socketReaderSlot = 0;
        public int stringSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            try
            {
                StreamReader reader = (StreamReader)challenge._GetObject(socketReaderSlot);
                string text = reader.ReadLine();
                if (text == null)
                    throw new IOException("La conexión se ha cerrado");

                challenge._SetString(stringSlot, text);
            }
            catch (System.Exception)
            {
                SocketStep.Fail(challenge, errorMessage);
            }

            return true;
        }
    }

    /// <summary>
    /// Escribe de forma segura una línea de texto en un datapuerto.
    /// </summary>
    /// <remarks>Si hay problemas da error.</remarks>
    public class SocketWriterWriteLine : ChallengeStep
    {
        public int socketWriterSlot = 0;
        public int stringSlot = 0;
        public string errorMessage;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            try
            {
                StreamWriter writer = (StreamWriter)challenge._GetObject(socketWriterSlot);
                writer.WriteLine(challenge._GetString(stringSlot));
            }
            catch (System.Exception)
            {
                SocketStep.Fail(challenge, errorMessage);
            }

            return true;
        }
    }

    /// <summary>
    /// Cierra el escritor, el lector y el stream de un datapuerto.
    /// </summary>
    public class SocketCloseReaderAndWriter : ChallengeStep
    {
        public int socketStreamSlot = 0;
        public int socketReaderSlot = 0;
        public int socketWriterSlot = 0;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            ((StreamWriter)challenge._GetObject(socketWriterSlot)).Close();
            ((StreamReader)challenge._GetObject(socketReaderSlot)).Close();
            ((NetworkStream)challenge._GetObject(socketStreamSlot)).Close();
            return true;
        }
    }
}
