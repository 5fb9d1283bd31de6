/*
 * Generic result sent to pages; the two-argument constructor fills Status and Data, and Msg is set
 * separately.
 */
namespace BrariTia.Entity.END
{
    /// <summary>
    /// 发给页面的结果：Status 状态，Data 数据，Msg 消息
    /// </summary>
    public class PageResult<T1, T2, T3>
    {
        public T1 Status { get; set; }
        public T2 Data { get; set; }
        public T3 Msg { get; set; }

        public PageResult()
        {
        }

        public PageResult(T1 status, T2 data)
        {
            Status = status;
            Data = data;
        }
    }
}
