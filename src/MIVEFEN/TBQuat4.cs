/*
 * Plain quaternion value whose public x, y, z and w float fields are set by its constructor.
 */
namespace MIVEFEN
{
    public struct TBQuat4
    {
        public float x;
        public float y;
        public float z;
        public float w;


        public TBQuat4(float xValue, float yValue, float zValue, float wValue)
        {
            this.x = xValue;
            this.y = yValue;
            this.z = zValue;
            this.w = wValue;
        }
    }
}
