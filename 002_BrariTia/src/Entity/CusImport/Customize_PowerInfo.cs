/*
 * Describes an edit-permission rule for one parameter: its EditType, a RangeType that defaults to
 * 2, and an EditRange list of key/label pairs that starts empty rather than null.
 */
using System.Collections.Generic;

namespace BrariTia.Entity.CusImport
{
    public class CustomPowerDto
    {
        public string ParameterName { get; set; } //参数名
        public int EditType { get; set; } //编辑类型
        public int RangeType { get; set; } = 2;//范围类型--1限制内容 2仅以下地方
        public List<MapperDto> EditRange { get; set; } = new List<MapperDto>(); // 禁用编辑范围==1)编辑范围
    }
    public class MapperDto
    {
        public int key { get; set; }
        public string label { get; set; }
    }
}
