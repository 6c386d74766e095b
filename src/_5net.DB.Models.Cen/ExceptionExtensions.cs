namespace _5net.DB.Models.Cen
{
    public static class ExceptionExtensions
    {
        /// <summary>The messages of the exception and of its inner exceptions, joined by the separator.</summary>
        public static string GetAllMessage(this Exception ex, string separator)
        {
            var messages = new List<string>();
            for (Exception? e = ex; e != null; e = e.InnerException)
                messages.Add(e.Message);
            return string.Join(separator, messages);
        }
    }
}
