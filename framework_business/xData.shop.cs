using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using framework_library;
using MySqlConnector;

namespace framework_business
{
    public static partial class xData
    {
        /// <summary>a keyword as a LIKE pattern that finds it anywhere, its own % and _ taken literally</summary>
        private static string Contains(string keyword)
        {
            return "%" + (keyword ?? "").Trim().Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%";
        }

        /// <summary>
        /// the active products with the keyword in their display name, description or specifications; a category, type or
        /// brand above 0 narrows them to it; an empty keyword matches every product
        /// </summary>
        public static ArrayList SearchProducts(string keyword, int catId, int typeId, int brandId, string orderBy, bool central = false)
        {
            using (MySqlConnection conn = OpenConnection(central))
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                List<string> where = new List<string> { "`isActive`=1" };
                if (catId > 0) { where.Add("`catId`=@cat"); cmd.Parameters.AddWithValue("@cat", catId); }
                if (typeId > 0) { where.Add("`typeId`=@type"); cmd.Parameters.AddWithValue("@type", typeId); }
                if (brandId > 0) { where.Add("`brandId`=@brand"); cmd.Parameters.AddWithValue("@brand", brandId); }
                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    where.Add("(`display` LIKE @kw OR `description` LIKE @kw OR `specifications` LIKE @kw)");
                    cmd.Parameters.AddWithValue("@kw", Contains(keyword));
                }
                cmd.CommandText = "SELECT * FROM " + TableName(typeof(oProduct), "pal_") + " WHERE " + string.Join(" AND ", where) + OrderBy(typeof(oProduct), orderBy);
                return ToObjects(Fill(cmd), typeof(oProduct));
            }
        }

        /// <summary>
        /// the active, unrestricted pages (oCanvas) with the keyword in their display name, description or SEO keywords, or in
        /// the title or text of the active content they show
        /// </summary>
        public static ArrayList SearchPageContent(string keyword, string orderBy, bool central = false)
        {
            using (MySqlConnection conn = OpenConnection(central))
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                cmd.Parameters.AddWithValue("@kw", Contains(keyword));
                cmd.Parameters.AddWithValue("@content", (int)pNums.Module.Content);
                cmd.CommandText = "SELECT * FROM " + TableName(typeof(oCanvas), "pal_") + " WHERE `isActive`=1 AND `isRestricted`=0 AND ("
                    + "`display` LIKE @kw OR `description` LIKE @kw OR `seoKeywords` LIKE @kw OR `recId` IN ("
                    + "SELECT m.`canvasId` FROM " + TableName(typeof(oCanvasMetaData), "pal_") + " m JOIN " + TableName(typeof(oContent), "pal_") + " c ON c.`recId`=m.`entityId`"
                    + " WHERE m.`moduleId`=@content AND c.`isActive`=1 AND (c.`title` LIKE @kw OR c.`contentHTML` LIKE @kw)))"
                    + OrderBy(typeof(oCanvas), orderBy);
                return ToObjects(Fill(cmd), typeof(oCanvas));
            }
        }

        /// <summary>the lines of an order with their product's display name and image, price and line total (qty x unit price)</summary>
        public static ArrayList FetchProductOrderItems(int orderId, bool central = false)
        {
            using (MySqlConnection conn = OpenConnection(central))
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                cmd.Parameters.AddWithValue("@order", orderId);
                cmd.CommandText = "SELECT i.`recId`, i.`qty`, i.`unitPrice`, COALESCE(p.`display`, '') AS `name`, COALESCE(p.`fileName`, '') AS `fileName`"
                    + " FROM " + TableName(typeof(oOrderItems), "pal_") + " i LEFT JOIN " + TableName(typeof(oProduct), "pal_") + " p ON p.`recId`=i.`productId`"
                    + " WHERE i.`orderId`=@order ORDER BY i.`recId`";
                ArrayList lines = ToObjects(Fill(cmd), typeof(oProductOrder));
                foreach (oProductOrder line in lines)
                {
                    line.total = line.unitPrice * line.qty;
                    line.priceDisplay = utils.returnFormattedDecimal(line.unitPrice.ToString(System.Globalization.CultureInfo.InvariantCulture), false);
                    line.totalDisplay = utils.returnFormattedDecimal(line.total.ToString(System.Globalization.CultureInfo.InvariantCulture), false);
                }
                return lines;
            }
        }
    }
}
