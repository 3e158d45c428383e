namespace JalbeRen.Protocol
{
    public class JalbeRenResponse : JalbeRenFrame
    {
        public JalbeRenFrame REQUEST { get; set; }
    }
}
