// Stand-in for GMap.NET's PointLatLng (GMap.NET is not served by any package registry here).
namespace GMap.NET
{
    public struct PointLatLng
    {
        public double Lat;
        public double Lng;

        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }
    }
}
