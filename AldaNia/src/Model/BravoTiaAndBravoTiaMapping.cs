/*
 * Pairs a BravoTia reading with its BravoTiaMapping so both travel together.
 */
namespace AldaNia.Model
{
    public class BravoTiaAndBravoTiaMapping
    {
        public BravoTia BravoTia { get; set; }
        public BravoTiaMapping BravoTiaMapping { get; set; }
    }
}
