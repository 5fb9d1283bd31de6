/*
 * Two response envelopes: the plain one starts data as a bare object, while the generic one leaves
 * data at default(T) and st false.
 */
namespace BrariTia.Entity
{
    public class ResponseUrlInfo
    {
        public bool st { get; set; } = false;
        public string errormsg { get; set; } = string.Empty;
        public object data { get; set; } = new object();
    }

    public class ResponseUrlInfo<T>
    {
        public bool st { get; set; }
        public string errormsg { get; set; } = string.Empty;
        public T data { get; set; }
    }
}
