/*
 * A JSON object held as a string-keyed dictionary; ToJson writes it through JSONHelper.Write, and
 * FromJson yields null unless the text parses to an object.
 */
using System.Collections.Generic;
using System.Text;

public class JsonObject : Dictionary<string, object> {
    public string ToJson() {
        StringBuilder _builder = new StringBuilder();
        JSONHelper.Write(_builder, this);
        return _builder.ToString();
    }

    public static JsonObject FromJson(string _json) {
        return JSONHelper.Parse(_json) as JsonObject;
    }
}
