/*
 * Response carrying a list of ScaleInfo devices for a resources request. The constructor taking
 * the request and devices takes its ID from JalbeRenFrame.NextCounter().
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using JalbeRen.Model.Implementation;

namespace JalbeRen.Protocol
{
    public class JalbeRenResponseResources : JalbeRenResponse
    {
        [JsonConstructor]
        public JalbeRenResponseResources()
        {
        }
        public JalbeRenResponseResources(JalbeRenRequestResources request, List<ScaleInfo> devices)
        {
            ID = JalbeRenFrame.NextCounter();
            REQUEST = request;

            DEVICES = devices;
        }

        public List<ScaleInfo> DEVICES { get; set; }
    }
}
