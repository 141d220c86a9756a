namespace MITEVEX.Helpers
{
    public static class ClassHelper
    {
        /// <summary>
        /// The value of obj's public property named propertyName, read by reflection.
        /// </summary>
        public static object GetValueFromClassProperty(string propertyName, object obj)
        {
            return obj.GetType().GetProperty(propertyName).GetValue(obj);
        }
    }
}
