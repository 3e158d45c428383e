namespace JalbeRen.Protocol
{
    public class JalbeRenRequestResources : JalbeRenFrame
    {
        public JalbeRenRequestResources()
        {
            ID = NextCounter();
        }
    }
}
