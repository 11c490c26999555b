/*
 * Maps one double input to one double result through a formula.
 */
namespace bravelia.ASAP2.Formulas
{
    public interface IEvaluator
    {
        double eval(double x);
    }
}
