/*
 * Maps one source column of an import to a target field, with its data type, display texts and int
 * flags for required and non-repeating values.
 */
namespace BrariTia.Entity.CusImport
{
    /// <summary>
    /// 关系映射关系实体类 
    /// </summary>
    public class ImportRelationInfo
    {
        public string Source { get; set; } = string.Empty;

        public int CusType { get; set; }

        /// <summary>
        /// Defaults to the string "0", not to an empty string.
        /// </summary>
        public string Target { get; set; } = "0";

        public string DataType { get; set; } = string.Empty;

        public string TargetName { get; set; } = string.Empty;

        public string SourceText { get; set; } = string.Empty;

        public string SourceReal { get; set; } = string.Empty;

        /// <summary>
        /// 是否必填
        /// </summary>
        public int SourceIsMust { get; set; }

        /// <summary>
        /// 此字段不能重复
        /// </summary>
        public int SourceIsRepeat { get; set; }
    }
}
