namespace Melmevo.Core
{
    /// <summary>
    /// A unit a channel can be given: the name shown to the user and the symbol written to the file
    /// (e.g. "Kilometers", "km").
    /// </summary>
    public class Unit
    {
        public Unit(string name, string symbol)
        {
            this.Name = name;
            this.Symbol = symbol;
        }

        public string Name { get; }

        public string Symbol { get; }

        public override string ToString() => this.Name;
    }
}
