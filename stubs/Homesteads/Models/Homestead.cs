// Stand-in for the Homesteads module: only what this project calls.
namespace Homesteads.Models
{
    public class Homestead
    {
        public int Tier { get; set; }
    }
}
