using System;

namespace BrariTia.Attribute
{
    /// <summary>
    /// 标记
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public abstract class BaseAttribute :System.Attribute
    {
        //抽象方法，具体字段需要实现的方法
        public abstract bool Validate(object value);
        //自定义错误信息
        public virtual string error { get; set; }
    }
}
