/*
 * Holds one public integer field; Default() returns an instance with it preset to
 * CodigoDedo.DESCONOCIDO rather than zero.
 */
namespace acquisition_commons
{
    public class MonodactilarParams
    {
        public int IdDedo;

        public static MonodactilarParams Default()
        {
            MonodactilarParams param = new MonodactilarParams();
            param.IdDedo = CodigoDedo.DESCONOCIDO;
            return param;
        }
    }
}
