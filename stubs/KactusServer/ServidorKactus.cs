// Stand-in for the Kactus app server: listens on 127.0.0.1 and speaks net.tcp (.NET Message
// Framing with the binary session encoding), one connection per session, dispatching each
// request by its Action to a SesionKactus.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmMgbbeBD.ServiceReference;

namespace KactusServer
{
    public class ServidorKactus
    {
        private const string Ns = "http://kactus";
        private static readonly Type[] Conocidos = { typeof(object[]) };
        private static readonly Dictionary<string, MethodInfo> Operaciones = typeof(IKNmMgbbeWCF).GetMethods()
            .ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);

        private readonly TcpListener escucha;
        private readonly int inactividad;
        private readonly DatosKactus datos = new DatosKactus();

        public ServidorKactus(int puerto, int inactividad, Dictionary<string, string> usuarios)
        {
            escucha = new TcpListener(IPAddress.Loopback, puerto);
            this.inactividad = inactividad;
            datos.Usuarios = usuarios;
        }

        // milliseconds the server waits after doing a request before it answers
        public int Demora { get; set; }

        public int Puerto
        {
            get { return ((IPEndPoint)escucha.LocalEndpoint).Port; }
        }

        public void Iniciar()
        {
            escucha.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient cliente = escucha.AcceptTcpClient();
                    new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Atender(TcpClient cliente)
        {
            var sesion = new SesionKactus(datos);
            MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            using (cliente)
            {
                NetworkStream red = cliente.GetStream();
                // a session idle longer than this is dropped: the read fails and the connection closes
                red.ReadTimeout = inactividad * 1000;
                try
                {
                    while (true)
                    {
                        int registro = red.ReadByte();
                        switch (registro)
                        {
                            case 0x00: Leer(red, 2); break;                  // version
                            case 0x01: Leer(red, 1); break;                  // mode
                            case 0x02: Leer(red, LeerTamano(red)); break;    // via
                            case 0x03: Leer(red, 1); break;                  // known encoding
                            case 0x0C: red.WriteByte(0x0B); break;           // preamble end, acknowledged
                            case 0x06:                                       // sized envelope: one request
                                Message pedido = codificador.ReadMessage(new ArraySegment<byte>(Leer(red, LeerTamano(red))), buffers);
                                ArraySegment<byte> respuesta = codificador.WriteMessage(Responder(sesion, pedido), int.MaxValue, buffers);
                                Thread.Sleep(Demora);
                                red.WriteByte(0x06);
                                EscribirTamano(red, respuesta.Count);
                                red.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                                break;
                            case 0x07: red.WriteByte(0x07); return;          // end
                            default: return;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static Message Responder(SesionKactus sesion, Message pedido)
        {
            MethodInfo metodo = Operaciones[pedido.Headers.Action];
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] argumentos = new object[parametros.Length];
            XmlDictionaryReader lector = pedido.GetReaderAtBodyContents();
            if (!lector.IsEmptyElement)
            {
                lector.ReadStartElement(metodo.Name, Ns);
                foreach (ParameterInfo p in parametros.Where(p => !p.IsOut))
                {
                    argumentos[p.Position] = Serializador(p.ParameterType, p.Name).ReadObject(lector);
                }
            }
            Message respuesta;
            try
            {
                object resultado = metodo.Invoke(sesion, argumentos);
                respuesta = Message.CreateMessage(pedido.Version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction,
                                                  new CuerpoRespuesta(metodo, resultado, argumentos));
            }
            catch (TargetInvocationException e) when (e.InnerException is FaultException)
            {
                respuesta = Message.CreateMessage(pedido.Version, new FaultCode("Receiver"), e.InnerException.Message,
                                                  "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, Conocidos);
        }

        private class CuerpoRespuesta : BodyWriter
        {
            private readonly MethodInfo metodo;
            private readonly object resultado;
            private readonly object[] argumentos;

            public CuerpoRespuesta(MethodInfo metodo, object resultado, object[] argumentos) : base(true)
            {
                this.metodo = metodo;
                this.resultado = resultado;
                this.argumentos = argumentos;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(metodo.Name + "Response", Ns);
                if (metodo.ReturnType != typeof(void))
                {
                    Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(writer, resultado);
                }
                foreach (ParameterInfo p in metodo.GetParameters().Where(p => p.ParameterType.IsByRef))
                {
                    Serializador(p.ParameterType, p.Name).WriteObject(writer, argumentos[p.Position]);
                }
                writer.WriteEndElement();
            }
        }

        private static byte[] Leer(Stream red, int cantidad)
        {
            byte[] datos = new byte[cantidad];
            red.ReadExactly(datos, 0, cantidad);
            return datos;
        }

        // sizes are 7-bit multibyte integers, low bits first
        private static int LeerTamano(Stream red)
        {
            int tamano = 0;
            for (int corrimiento = 0; ; corrimiento += 7)
            {
                int octeto = red.ReadByte();
                if (octeto < 0)
                {
                    throw new EndOfStreamException();
                }
                tamano |= (octeto & 0x7F) << corrimiento;
                if ((octeto & 0x80) == 0)
                {
                    return tamano;
                }
            }
        }

        private static void EscribirTamano(Stream red, int tamano)
        {
            while (tamano >= 0x80)
            {
                red.WriteByte((byte)(tamano | 0x80));
                tamano >>= 7;
            }
            red.WriteByte((byte)tamano);
        }
    }
}
