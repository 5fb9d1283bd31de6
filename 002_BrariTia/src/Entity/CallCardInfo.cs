/*
 * Describes a call card: its direction, call type and number, plus one FollowModel for a customer
 * follow-up and one RelationModel for a supplier relation. Each of the three classes carries its
 * own IndexType, and nothing here keeps them in agreement.
 */
namespace BrariTia.Entity
{
    public class CallCardInfo
    {
        public bool IsComingCall { get; set; }
        public int CallType { get; set; }
        public string Tel { get; set; } = string.Empty;
        /// <summary>
        /// Both nested models are created with the card, so their fields can be set without a null
        /// check unless the property is reassigned.
        /// </summary>
        public FollowModel FollowModel { get; set; } = new FollowModel();
        public RelationModel RelationModel { get; set; } = new RelationModel();
        public int IndexType { get; set; }
        public int CusTelListCount { get; set; }
    }
    public class FollowModel
    {
        public int PID { get; set; }
        public int FollowID { get; set; }
        public int IndexType { get; set; }
        public int CusID { get; set; }
        public string CusName { get; set; } = string.Empty;
        public int LinkManID { get; set; }
        public string LinkManName { get; set; } = string.Empty;
    }
    public class RelationModel
    {
        public int PID { get; set; }
        public int RelationID { get; set; }
        public int IndexType { get; set; }
        public int SupplierID { get; set; }
        public string SupplierName { get; set; } = string.Empty;
        public int LinkManID { get; set; }
        public string LinkManName { get; set; } = string.Empty;
    }
}
