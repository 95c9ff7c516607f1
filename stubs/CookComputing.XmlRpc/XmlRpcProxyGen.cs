// Stand-in for the XML-RPC.NET library (CookComputing.XmlRpc), which no package registry serves
// here. Written from this project's callers: only what SOLSALOR calls, doing real XML-RPC over HTTP.
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;

namespace CookComputing.XmlRpc
{
    /// <summary>
    /// Names the remote method that an interface method calls.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class XmlRpcMethodAttribute : Attribute
    {
        public string Method { get; private set; }

        public XmlRpcMethodAttribute(string method)
        {
            Method = method;
        }
    }

    public interface IXmlRpcProxy
    {
        string Url { get; set; }

        /// <summary>
        /// Milliseconds a call may take; -1 for none.
        /// </summary>
        int Timeout { get; set; }
    }

    public static class XmlRpcProxyGen
    {
        /// <summary>
        /// Each method of T that carries an XmlRpcMethodAttribute POSTs a methodCall to Url and
        /// returns the methodResponse's value as its return type. A fault response throws.
        /// </summary>
        public static T Create<T>()
        {
            return (T)new XmlRpcRealProxy(typeof(T)).GetTransparentProxy();
        }
    }

    internal class XmlRpcRealProxy : RealProxy, IXmlRpcProxy
    {
        public string Url { get; set; }
        public int Timeout { get; set; } = -1;

        public XmlRpcRealProxy(Type type) : base(type)
        {
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            try
            {
                var method = (MethodInfo)call.MethodBase;
                object result;
                if (method.DeclaringType == typeof(IXmlRpcProxy))
                {
                    result = method.Invoke(this, call.Args);
                }
                else
                {
                    var attribute = (XmlRpcMethodAttribute)Attribute.GetCustomAttribute(method, typeof(XmlRpcMethodAttribute));
                    var response = post(XmlRpcValues.MethodCall(attribute.Method, call.Args));
                    result = XmlRpcValues.ToType(XmlRpcValues.ParseResponse(response), method.ReturnType);
                }

                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e is TargetInvocationException ? e.InnerException : e, call);
            }
        }

        private string post(string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "text/xml";
            request.KeepAlive = false;
            request.Timeout = Timeout;
            request.ReadWriteTimeout = Timeout;

            var data = Encoding.UTF8.GetBytes(body);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
