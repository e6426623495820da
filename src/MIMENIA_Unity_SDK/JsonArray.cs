/*
 * A JSON array held as a list of objects; FromJson yields null unless the text parses to an array.
 */
using System.Collections.Generic;

public class JsonArray : List<object> {
    public JsonArray() { }

    public JsonArray(int _capacity) : base(_capacity) { }

    public static JsonArray FromJson(string _json) {
        return JSONHelper.Parse(_json) as JsonArray;
    }
}
