/*
 * Plain settable properties with no logic; nothing here links ParentID, the path strings or Depth
 * to each other.
 */
namespace BrariTia.Entity.CusImport
{
    public class ListMultiInfo
    {
        public string Text { get; set; }
        public string ID { get; set; }
        public string ParentID { get; set; }
        public string IDPath { get; set; }
        public string TextPath { get; set; }
        public string OneAbc { get; set; }
        public int Depth { get; set; }
    }
}
