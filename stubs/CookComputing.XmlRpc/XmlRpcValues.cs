// Stand-in for the XML-RPC.NET library (CookComputing.XmlRpc): the XML-RPC value encoding, used by
// the proxy and by the ComputeBox stand-in. Values: int, double, boolean, string, arrays and structs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace CookComputing.XmlRpc
{
    public static class XmlRpcValues
    {
        public static string MethodCall(string method, object[] args)
        {
            return new XElement("methodCall",
                new XElement("methodName", method),
                new XElement("params", args.Select(a => new XElement("param", ToValue(a))))).ToString(SaveOptions.DisableFormatting);
        }

        public static string MethodResponse(object result)
        {
            return new XElement("methodResponse", new XElement("params", new XElement("param", ToValue(result)))).ToString(SaveOptions.DisableFormatting);
        }

        public static string Fault(int code, string message)
        {
            var fault = new Dictionary<string, object> { { "faultCode", code }, { "faultString", message } };
            return new XElement("methodResponse", new XElement("fault", ToValue(fault))).ToString(SaveOptions.DisableFormatting);
        }

        public static object[] ParseCall(string xml, out string method)
        {
            var call = XElement.Parse(xml);
            method = (string)call.Element("methodName");
            return call.Elements("params").Elements("param").Select(p => FromValue(p.Element("value"))).ToArray();
        }

        /// <summary>
        /// Returns the response's value. A fault throws with its code and text.
        /// </summary>
        public static object ParseResponse(string xml)
        {
            var response = XElement.Parse(xml);
            var fault = response.Element("fault");
            if (fault != null)
            {
                var members = (IDictionary<string, object>)FromValue(fault.Element("value"));
                throw new Exception($"XML-RPC fault {members["faultCode"]}: {members["faultString"]}");
            }

            return FromValue(response.Element("params").Element("param").Element("value"));
        }

        /// <summary>
        /// A dictionary or any other object that is not a plain value is sent as a struct, field by
        /// field.
        /// </summary>
        public static XElement ToValue(object value)
        {
            XElement content;
            switch (value)
            {
                case int i:
                    content = new XElement("i4", i);
                    break;
                case double d:
                    content = new XElement("double", d);
                    break;
                case bool b:
                    content = new XElement("boolean", b ? 1 : 0);
                    break;
                case string s:
                    content = new XElement("string", s);
                    break;
                // A byte[] goes out here as an array of per-item values, whereas XML-RPC.NET sends
                // byte[] as base64.
                case Array array:
                    content = new XElement("array", new XElement("data", array.Cast<object>().Select(ToValue)));
                    break;
                default:
                    var members = value as IDictionary<string, object>
                        ?? value.GetType().GetFields().ToDictionary(f => f.Name, f => f.GetValue(value));
                    content = new XElement("struct", members.Select(m =>
                        new XElement("member", new XElement("name", m.Key), ToValue(m.Value))));
                    break;
            }

            return new XElement("value", content);
        }

        /// <summary>
        /// Arrays come back as object[] and structs as a dictionary of their members.
        /// </summary>
        public static object FromValue(XElement value)
        {
            var content = value.Elements().FirstOrDefault();
            if (content == null)
            {
                return value.Value;
            }

            switch (content.Name.LocalName)
            {
                case "i4":
                case "int":
                    return int.Parse(content.Value, CultureInfo.InvariantCulture);
                case "double":
                    return XmlConvert.ToDouble(content.Value);
                case "boolean":
                    return content.Value.Trim() == "1";
                case "string":
                    return content.Value;
                case "array":
                    return content.Elements("data").Elements("value").Select(FromValue).ToArray();
                case "struct":
                    return content.Elements("member").ToDictionary(m => (string)m.Element("name"), m => FromValue(m.Element("value")));
                default:
                    // dateTime.iso8601 and base64, which the XML-RPC spec defines and XML-RPC.NET
                    // reads as DateTime and byte[], throw here instead.
                    throw new NotSupportedException("XML-RPC type " + content.Name.LocalName);
            }
        }

        /// <summary>
        /// Turns a decoded value into the given type: arrays item by item, structs field by name.
        /// </summary>
        public static object ToType(object value, Type type)
        {
            if (type.IsArray)
            {
                var items = (object[])value;
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (var i = 0; i < items.Length; ++i)
                {
                    array.SetValue(ToType(items[i], type.GetElementType()), i);
                }
                return array;
            }

            if (value is IDictionary<string, object> members)
            {
                var result = Activator.CreateInstance(type);
                foreach (var field in type.GetFields())
                {
                    if (members.TryGetValue(field.Name, out var member))
                    {
                        field.SetValue(result, ToType(member, field.FieldType));
                    }
                }
                return result;
            }

            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
