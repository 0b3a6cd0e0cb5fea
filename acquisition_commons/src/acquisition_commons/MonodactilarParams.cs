namespace acquisition_commons
{
    public class MonodactilarParams
    {
        public int IdDedo;

        public static MonodactilarParams Default()
        {
            MonodactilarParams param = new MonodactilarParams();
            // 0 matches CodigoDedo.DESCONOCIDO, for which Nombre gives an empty name.
            param.IdDedo = 0;
            return param;
        }
    }
}
