/*
 * Holds optional user profile values in static properties that start empty or zero. GetJson turns
 * whichever of them are set into a JSON fragment.
 */
namespace PridaDex
{
    public static class User
    {
        public static string gender { get; set; } = "";
        public static int age { get; set; } = 0;
        public static string education { get; set; } = "";
        public static string ethnicity { get; set; } = "";
        public static string language { get; set; } = "";
        public static string interests { get; set; } = "";
        public static int income { get; set; } = 0;
        public static string incomeCurrency { get; set; } = "";

        public static string GetJson()
        {
            // Numbers are added only when above 0 and strings only when non-empty, each followed
            // by a comma.
            string json = "";
            if (User.age > 0)
            {
                json += "\"age\":" + age + ",";
            }
            if (User.gender.Length > 0)
            {
                json += "\"gender\":\"" + gender + "\",";
            }
            if (User.education.Length > 0)
            {
                json += "\"education\":\"" + education + "\",";
            }
            if (User.language.Length > 0)
            {
                json += "\"language\":\"" + language + "\",";
            }
            if (User.ethnicity.Length > 0)
            {
                json += "\"ethnicity\":\"" + ethnicity + "\",";
            }
            if (User.interests.Length > 0)
            {
                json += "\"interests\":\"" + interests + "\",";
            }
            if (User.income > 0)
            {
                json += "\"income\":" + income + ",";
            }
            if (User.incomeCurrency.Length > 0)
            {
                json += "\"incomeCurrency\":\"" + incomeCurrency + "\",";
            }
            // Drops the trailing comma and wraps the fields without outer braces. Age 30 and
            // gender "f" give "user": {"data": {"age":30,"gender":"f"}}. With nothing set, the
            // result is the empty string.
            if (json.Length > 0)
            {
                json = json.Substring(0, json.Length - 1);
                json = "\"data\": {" + json + "}";
                json = "\"user\": {" + json + "}";
            }
            return json;
        }
    }
}
