/*
 * Each eSetting value picks one bit of a single int, which setValue sets or clears, isTrue tests
 * and getValue returns for saving.
 */
namespace FChat.Data
{
    public class NormalSetting
    {
        private int value;
        private NormalSetting() { }

        public NormalSetting(int v)
        {
            this.value = v;
        }

        public bool isTrue(eSetting st)
        {
            int e = (int)st;
            // For example, a setting equal to 3 tests mask 8, so a value of 10 (binary 1010) gives
            // true.
            return ((1 << e) & value)>0;
        }
        public void setValue(eSetting st, bool b)
        {
            int e = (int)st;
            if (b)
            {
                this.value |= (1 << e);
            }
            else
            {
                // ANDing with the inverted mask clears only this bit and leaves the others
                // unchanged.
                this.value &= ~(1 << e);
            }
        }
        public int getValue()
        {
            return this.value;
        }
    }
}
