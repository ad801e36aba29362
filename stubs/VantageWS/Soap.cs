// Stand-in for the .asmx SOAP 1.1 layer: reads the envelope, calls the Service method named by the body and writes its response or a fault.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace VantageWS
{
    public class AuthenticationToken
    {
        public string UserCode;
        public string Password;
        public string AccessCode;
        public string ProductVersion;
    }

    public static class Soap
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string Ns = "http://tempuri.org/";
        static readonly Dictionary<string, XmlSerializer> serializers = new Dictionary<string, XmlSerializer>();

        public static void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                // Any request but a POST to this one path gets an empty 404 in this stub, whereas
                // an .asmx service also answers GET, for instance with its WSDL or help page.
                if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.Equals("/VantageWS/VantageWS.asmx", StringComparison.OrdinalIgnoreCase))
                {
                    response.StatusCode = 404;
                    return;
                }
                byte[] body;
                try
                {
                    XmlDocument request = new XmlDocument();
                    request.Load(context.Request.InputStream);
                    body = Call(request);
                }
                catch (Exception e)
                {
                    if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                    Console.WriteLine(e);
                    body = Fault(e.Message);
                    response.StatusCode = 500;
                }
                response.ContentType = "text/xml; charset=utf-8";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            finally
            {
                response.Close();
            }
        }

        static byte[] Call(XmlDocument request)
        {
            XmlNamespaceManager nm = new XmlNamespaceManager(request.NameTable);
            nm.AddNamespace("soap", SoapNs);
            nm.AddNamespace("t", Ns);
            XmlElement call = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Body/*", nm);
            // The method is picked by the local name of the first Body element and the SOAPAction
            // header is not read, unlike .asmx, whose default routing goes by SOAPAction.
            MethodInfo method = typeof(Service).GetMethod(call.LocalName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (method == null) throw new Exception("Unknown method " + call.LocalName);

            Service service = new Service();
            XmlElement header = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Header/t:AuthenticationToken", nm);
            if (header != null)
            {
                service.Token = (AuthenticationToken)Read(header, typeof(AuthenticationToken));
                service.Token.Password = Service.DecryptPassword(service.Token.Password);
            }
            if (method.Name != "HelloWorld" && method.Name != "ValidateUserCredentials" && service.User == null)
                throw new Exception("Invalid User Id/Password");

            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            foreach (XmlNode node in call.ChildNodes)
            {
                if (!(node is XmlElement)) continue;
                int i = Array.FindIndex(parameters, p => p.Name == node.LocalName);
                if (i < 0) throw new Exception("Unknown parameter " + node.LocalName + " of " + method.Name);
                args[i] = Read((XmlElement)node, ElementType(parameters[i]));
            }
            for (int i = 0; i < args.Length; i++)
                if (args[i] == null && ElementType(parameters[i]).IsValueType) args[i] = Activator.CreateInstance(ElementType(parameters[i]));

            object result;
            lock (Service.Data) result = method.Invoke(service, args);

            MemoryStream stream = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartDocument();
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteAttributeString("xmlns", "xsi", null, XmlSchema.InstanceNamespace);
                w.WriteAttributeString("xmlns", "xsd", null, XmlSchema.Namespace);
                w.WriteStartElement("soap", "Body", SoapNs);
                w.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void)) Write(w, method.Name + "Result", method.ReturnType, result);
                for (int i = 0; i < parameters.Length; i++)
                    if (parameters[i].ParameterType.IsByRef) Write(w, parameters[i].Name, ElementType(parameters[i]), args[i]);
                w.WriteEndDocument();
            }
            return stream.ToArray();
        }

        static Type ElementType(ParameterInfo p)
        {
            return p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
        }

        static XmlSerializer Serializer(string name, Type type)
        {
            lock (serializers)
            {
                XmlSerializer s;
                if (!serializers.TryGetValue(name + "|" + type, out s))
                {
                    s = new XmlSerializer(type, new XmlRootAttribute(name) { Namespace = Ns });
                    serializers.Add(name + "|" + type, s);
                }
                return s;
            }
        }

        static object Read(XmlElement element, Type type)
        {
            return Serializer(element.LocalName, type).Deserialize(new XmlNodeReader(element));
        }

        static void Write(XmlWriter w, string name, Type type, object value)
        {
            if (value == null) return;
            if (value is DataSet) ((DataSet)value).AcceptChanges();
            Serializer(name, type).Serialize(w, value);
        }

        static byte[] Fault(string message)
        {
            MemoryStream stream = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartDocument();
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteStartElement("soap", "Body", SoapNs);
                w.WriteStartElement("soap", "Fault", SoapNs);
                w.WriteStartElement("faultcode", "");
                w.WriteQualifiedName("Server", SoapNs);
                w.WriteEndElement();
                w.WriteElementString("faultstring", "", message);
                w.WriteElementString("detail", "", "");
                w.WriteEndDocument();
            }
            return stream.ToArray();
        }
    }
}
