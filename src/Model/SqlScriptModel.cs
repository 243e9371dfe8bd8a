namespace Model
{
    // Keyless results of raw SQL: a scalar text function and an int table function.
    public class SqlScriptModel
    {
        public string? Name { get; set; }
    }

    public class SqlIntFunctionModel
    {
        public int Value { get; set; }
    }
}
