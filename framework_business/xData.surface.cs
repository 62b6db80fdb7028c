/*
 * Turns a surface's items into a DataTable with one row per item and one text column per active
 * field of a listed type, in the fields' sequence order. The three public readers differ only in
 * what they pass to SurfaceTable: one item or all active items, display or stored formatting, and
 * the key column's name. SurfaceTable reads the fields, lookup texts, items and field values, then
 * asks FieldText for each cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace framework_business
{
    /// <summary>the items of a surface as tables: a row an item, a column a field named by its surfaceFieldName</summary>
    public static partial class xData
    {
        /// <summary>for the grid: recId, then each field's value as shown (Yes/No, lookup text, dd/MM/yyyy)</summary>
        public static DataTable GetSurfaceData(int surfaceId, bool central)
        {
            return SurfaceTable(surfaceId, 0, true, "recId", central);
        }

        /// <summary>one item: each field's value as stored (1/0, yyyy-MM-dd, the relational value or the lookup text)</summary>
        public static DataTable GetSurfaceItemData(int surfaceId, int itemId, bool central)
        {
            return SurfaceTable(surfaceId, itemId, false, "recId", central);
        }

        /// <summary>for export: itemID, surfaceId, then each field's value as stored</summary>
        public static DataTable GetSurfaceDataAll(int surfaceId, bool central)
        {
            return SurfaceTable(surfaceId, 0, false, "itemID", central);
        }

        private static DataTable SurfaceTable(int surfaceId, int itemId, bool display, string keyColumn, bool central)
        {
            List<oSurfaceField> fields = SurfaceDataFields(surfaceId, central);
            // All lookup rows are read, keyed by recId, so FieldText can turn a stored lookup id
            // into its text.
            Dictionary<int, string> lookups = GetTypedCollection("recId", typeof(oSurfaceLookup), "", "pal_", central).Cast<oSurfaceLookup>().ToDictionary(l => l.recId, l => l.display);
            DataTable table = new DataTable();
            table.Columns.Add(keyColumn, typeof(int));
            // Only the export form has this column, and every row gets the same surfaceId.
            if (keyColumn == "itemID") table.Columns.Add("surfaceId", typeof(int));
            foreach (oSurfaceField f in fields) table.Columns.Add(f.surfaceFieldName);

            // With an item id the item is fetched by recId alone, without checking its surface or
            // isActive; otherwise the surface's active items come in recId order.
            ArrayList items = itemId > 0 ? GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_", central)
                : GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "surfaceId,isActive", surfaceId + ",1", "recId", "pal_", central);
            // Values for the one item or the whole surface come in one query and are grouped by
            // item, so each row reads only its own.
            ILookup<int, oSurfaceFieldData> data = GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), itemId > 0 ? "surfaceItemId" : "surfaceId", (itemId > 0 ? itemId : surfaceId).ToString(), "", "pal_", central)
                .Cast<oSurfaceFieldData>().ToLookup(d => d.surfaceItemId);
            foreach (oSurfaceItem item in items)
            {
                DataRow row = table.NewRow();
                row[keyColumn] = item.recId;
                if (keyColumn == "itemID") row["surfaceId"] = surfaceId;
                foreach (oSurfaceField f in fields)
                {
                    // When an item has several values for one field, the first read is used; with
                    // none the cell is empty.
                    oSurfaceFieldData value = data[item.recId].FirstOrDefault(d => d.surfaceFieldID == f.recId);
                    row[f.surfaceFieldName] = value == null ? "" : FieldText(f, value, lookups, display);
                }
                table.Rows.Add(row);
            }
            return table;
        }

        internal static List<oSurfaceField> SurfaceDataFields(int surfaceId, bool central)
        {
            // A field whose type is not in this list gets no column, and its stored values are
            // skipped.
            int[] types = { (int)pNums.FieldType.text, (int)pNums.FieldType.number, (int)pNums.FieldType.decimal_number, (int)pNums.FieldType.picklist,
                (int)pNums.FieldType.date, (int)pNums.FieldType.boolean, (int)pNums.FieldType.radioButtonList, (int)pNums.FieldType.note };
            return GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive", surfaceId + ",1", "sequence", "pal_", central)
                .Cast<oSurfaceField>().Where(f => types.Contains(f.surfaceFieldTypeId)).ToList();
        }

        private static string FieldText(oSurfaceField f, oSurfaceFieldData v, Dictionary<int, string> lookups, bool display)
        {
            switch ((pNums.FieldType)f.surfaceFieldTypeId)
            {
                case pNums.FieldType.number: return v.surfaceFieldValueNum.ToString();
                // Decimals keep two places with a point in any culture, e.g. 12.5 gives 12.50;
                // whole numbers use the current culture.
                case pNums.FieldType.decimal_number: return v.surfaceFieldValueDecimal.ToString("0.00", CultureInfo.InvariantCulture);
                // DateTime.MinValue gives an empty cell rather than a year-1 date.
                case pNums.FieldType.date: return v.surfaceFieldValueDate == DateTime.MinValue ? "" : v.surfaceFieldValueDate.ToString(display ? "dd/MM/yyyy" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
                case pNums.FieldType.boolean: return display ? (v.surfaceFieldValueBool ? "Yes" : "No") : (v.surfaceFieldValueBool ? "1" : "0");
                case pNums.FieldType.picklist:
                case pNums.FieldType.radioButtonList:
                    // A list bound to a relational object returns its stored text in both modes;
                    // otherwise the lookup id becomes its text, or empty when no lookup has that
                    // id.
                    if (f.relationalObject != "") return v.surfaceFieldValueChar;
                    return lookups.ContainsKey(v.surfaceFieldLookupID) ? lookups[v.surfaceFieldLookupID] : "";
                default: return v.surfaceFieldValueChar;
            }
        }
    }
}
