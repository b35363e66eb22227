using System.Collections.Generic;

namespace Melmevo.CanPackage
{
    public class Manufacturer
    {
        public string Name { get; set; }

        public List<Model> Models { get; set; } = new List<Model>();
    }
}
