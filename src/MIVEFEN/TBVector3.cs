/*
 * Three-float value passed by value to the plugin, whose field order defines its marshalled
 * layout. set overwrites it in place so a field can be reused every frame.
 */
namespace MIVEFEN
{
    public struct TBVector3
    {
        public float x;
        public float y;
        public float z;

         public TBVector3(float xValue, float yValue, float zValue)
        {
            this.x = xValue;
            this.y = yValue;
            this.z = zValue;
        }

        public void set(float xValue, float yValue, float zValue)
        {
            this.x = xValue;
            this.y = yValue;
            this.z = zValue;
        }
    }
}
