namespace PeriluneAndroid
{
   public partial class Resource
   {
   }
}
