namespace CForce2.Engine
{
    /// <summary>
    /// One case of the wellbore case store, as listed by LedaFlowAdapter.GetVisibleCases. The
    /// lower-case names are bound by the case dialog (DisplayMemberPath="name").
    /// </summary>
    public class LedaFlowCase
    {
        public string uuid { get; set; }
        public string name { get; set; }
    }
}
