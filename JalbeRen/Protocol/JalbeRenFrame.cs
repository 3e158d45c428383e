/*
 * A JalbeRenBOX message as JSON. FRAME names the message class, so Parse gives back an object of
 * that class; text that is no JalbeRenBOX message gives null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;

namespace JalbeRen.Protocol
{
    public class JalbeRenFrame
    {
        private static int counter;

        public static int NextCounter() => Interlocked.Increment(ref counter);

        public int ID { get; set; }

        public string FRAME => GetType().Name;

        public string Format() => JsonConvert.SerializeObject(this);

        public static JalbeRenFrame Parse(string text)
        {
            try
            {
                var json = JObject.Parse(text);
                var type = Type.GetType(typeof(JalbeRenFrame).Namespace + "." + json.Value<string>(nameof(FRAME)));
                return type != null && typeof(JalbeRenFrame).IsAssignableFrom(type) ? (JalbeRenFrame)json.ToObject(type) : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
