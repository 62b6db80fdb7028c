/*
 * Exercises the shop through a browser and through xData: the admin pages for brands, categories
 * and products with their attachments, the public listing and product pages, the cart with its
 * quote request, the site search, product search and order lines. Each test tags its records with
 * a random eight-character suffix so names, addresses and counts stay apart between runs. Category
 * and Product save records directly, storing names with spaces replaced by ~, the form the
 * /products and /product addresses use. LinkAfter and CartCount read postback targets and the cart
 * count out of the page HTML, while the last two tests call SearchProducts and
 * FetchProductOrderItems without a page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using framework_business;
using Xunit;

namespace palette.tests
{
    /// <summary>the product catalogue admin, the products pages, the cart with its quote request, and the site search</summary>
    public class ShopTests
    {
        /// <summary>
        /// first eight hex characters of a new Guid.
        /// </summary>
        private static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>
        /// the query's first value as an int, used for ids, sequences and counts.
        /// </summary>
        private static int Id(string sql, params object[] args) { return Convert.ToInt32(Db.Scalar(sql, args)); }

        private static int Category(string category, int parentId = 0)
        {
            // the stored name is the category with ~ for spaces, e.g. Supports ab12cd34 becomes
            // Supports~ab12cd34, the segment /products/ addresses use; a parent id puts the record
            // under that category.
            return xData.SaveTyped("recId", typeof(oProductCategory), new oProductCategory { category = category, name = category.Replace(" ", "~"), parentId = parentId, isActive = true });
        }

        private static oProduct Product(string display, int catId, decimal price, int typeId = 0, int brandId = 0, string description = "", bool active = true)
        {
            oProduct p = new oProduct { display = display, name = display.Replace(" ", "~"), catId = catId, typeId = typeId, brandId = brandId, price = price, description = description, isActive = active };
            // the saved id is set on the returned product so tests can reach its attachments and
            // order lines.
            p.recId = xData.SaveTyped("recId", typeof(oProduct), p);
            return p;
        }

        /// <summary>the postback target of a LinkButton that follows the given text in the page</summary>
        private static string LinkAfter(Browser b, string text, string link)
        {
            // the first __doPostBack target after text whose name ends in link, with the page's
            // quotes HTML-encoded as &#39;; empty text picks the first such link on the page, and
            // no match gives an empty string.
            return Regex.Match(b.Html, Regex.Escape(text) + ".*?__doPostBack\\(&#39;([^&]*" + link + ")&#39;", RegexOptions.Singleline).Groups[1].Value;
        }

        /// <summary>
        /// digits of the lblCartCount label, empty if it is blank or absent.
        /// </summary>
        private static string CartCount(Browser b) { return Regex.Match(b.Html, "lblCartCount\">(\\d*)<").Groups[1].Value; }

        [Fact]
        public void AdminProductBrandsAddsEditsAndDeletes()
        {
            string t = Tag();
            Browser b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_ProductBrands.aspx");
            b.PostBack("btnNewBrand");
            // the brand is created at sequence 3.
            b.Click("btnSave", new Dictionary<string, string> { { "txtBrand", "Acme " + t }, { "ddSequence", "3" } });
            Assert.Contains("your Brand was created successfully.", b.Html);

            b.Click("btnCancel");
            // the edit link runs asynchronously; only the brand panel is refreshed and its delta
            // carries no error.
            b.Async("upProductBrand", CanvasTests.RowLink(b, "Acme " + t, "lnkEdit"));
            Assert.Equal(new[] { "ctl00_cphMain_productBrands1_upProductBrand" }, b.Panels);
            Assert.DoesNotContain("|error|", b.Delta);
            b.Click("btnSave", new Dictionary<string, string> { { "txtBrand", "Acme Pro " + t } });
            Assert.Contains("your changes were updated successfully.", b.Html);
            // the rename keeps sequence 3 although the edit form sent none.
            Assert.Equal(3, Id("SELECT sequence FROM pal_ProductBrand WHERE brand=@0", "Acme Pro " + t));
            // a new brand starts at sequence 0, not at the one last edited
            b.Click("btnCancel");
            b.PostBack("btnNewBrand");
            b.Click("btnSave", new Dictionary<string, string> { { "txtBrand", "Beta " + t } });
            Assert.Equal(0, Id("SELECT sequence FROM pal_ProductBrand WHERE brand=@0", "Beta " + t));
            b.Click("btnCancel");
            // the second brand is removed without a check; the final count covers it.
            b.PostBack(CanvasTests.RowLink(b, "Beta " + t, "lnkRemove"));

            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "Acme Pro " + t, "lnkRemove"));
            Assert.Contains("the selected Brand was deleted successfully.", b.Html);
            // no brand with this tag is left.
            Assert.Equal(0, Id("SELECT COUNT(*) FROM pal_ProductBrand WHERE brand LIKE @0", "%" + t));
        }

        [Fact]
        public void AdminProductCategoriesAddsATypeUnderACategoryDrillsInAndOutEditsAndDeletes()
        {
            string t = Tag();
            Browser b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_ProductCategories.aspx");
            b.Click("btnNewCategory");
            b.Click("btnSave", new Dictionary<string, string> { { "txtCategory", "Braces " + t }, { "txtCaption", "Support" } });
            Assert.Contains("your category was created successfully.", b.Html);
            int braces = Id("SELECT recId FROM pal_ProductCategory WHERE category=@0", "Braces " + t);
            // the name is the category with ~ for its space.
            Assert.Equal("Braces~" + t, Db.Scalar("SELECT name FROM pal_ProductCategory WHERE recId=@0", braces));

            b.Click("btnCancel");
            // drilling into the category's children switches the grid heading to Type, and a
            // category made there takes Braces as its parent.
            b.PostBack(CanvasTests.RowLink(b, "Braces " + t, "lnkChildren"));
            Assert.Contains(">Type<", b.Html);
            b.Click("btnNewCategory");
            b.Click("btnSave", new Dictionary<string, string> { { "txtCategory", "Knee " + t } });
            Assert.Equal(braces, Id("SELECT parentId FROM pal_ProductCategory WHERE category=@0", "Knee " + t));

            b.Click("btnCancel");
            // lnkParent goes back up, and the Braces row's badge counts its one type.
            b.PostBack(CanvasTests.RowLink(b, "Knee " + t, "lnkParent"));
            Assert.Contains(">Category<", b.Html);
            Assert.Contains("<span class=\"badge\">1</span>", Regex.Match(b.Html, "<tr><td>Braces " + t + ".*?</tr>", RegexOptions.Singleline).Value);
            b.PostBack(CanvasTests.RowLink(b, "Braces " + t, "lnkEdit"));
            b.Click("btnSave", new Dictionary<string, string> { { "txtCaption", "Firm support" } });
            Assert.Contains("your changes were updated successfully.", b.Html);
            Assert.Equal("Firm support", Db.Scalar("SELECT caption FROM pal_ProductCategory WHERE recId=@0", braces));

            b.Click("btnCancel");
            // the type is removed before its category, and the count shows both gone.
            b.PostBack(CanvasTests.RowLink(b, "Braces " + t, "lnkChildren"));
            b.PostBack(CanvasTests.RowLink(b, "Knee " + t, "lnkRemove"));
            Assert.Contains("the selected category was deleted successfully.", b.Html);
            b.PostBack(CanvasTests.RowLink(b, "Braces " + t, "lnkRemove"));
            Assert.Equal(0, Id("SELECT COUNT(*) FROM pal_ProductCategory WHERE category LIKE @0", "%" + t));
        }

        [Fact]
        public void AdminProductsAddsEditsDeletesAndManagesItsImagesAndDocuments()
        {
            string t = Tag();
            int cat = Category("Supports " + t), type = Category("Ankle " + t, cat);
            int brand = xData.SaveTyped("recId", typeof(oProductBrand), new oProductBrand { brand = "Brand " + t, isActive = true });
            Browser b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_Products.aspx");
            b.PostBack("btnNewProduct");
            Dictionary<string, string> form = new Dictionary<string, string> { { "txtName", "Ankle" + t }, { "ddCategories", cat.ToString() }, { "chkActive", "on" } };
            // the category is posted back before type and brand are set, and the same form
            // dictionary is kept so the save sends name, category and active flag with them.
            b.PostBack("ddCategories", "", form);
            form["ddTypes"] = type.ToString();
            form["ddBrands"] = brand.ToString();
            form["txtPrice"] = "1234.5";
            b.Click("btnSave", form);
            Assert.Contains("your Product was created successfully.", b.Html);
            // price 1234.5 comes back formatted as 1,234.50 and is stored as 1234.50.
            Assert.Equal("1,234.50", b.Value("txtPrice"));
            oProduct saved = (oProduct)xData.GetTypedByCriteriaSpecific("recId", typeof(oProduct), "name", "Ankle" + t)[0];
            Assert.Equal(new object[] { cat, type, brand, 1234.50m }, new object[] { saved.catId, saved.typeId, saved.brandId, saved.price });

            b.Click("btnUploadImage");
            // the upload button opens the attachments modal by script.
            Assert.Contains("$('#modAttachments').modal();", b.Html);
            b.Click("attachments$btnNewAttachment");
            b.PostBack("attachments$ddAttachmentType", "", new Dictionary<string, string> { { "attachments$ddAttachmentType", "1" } });
            // type 1 takes an 800 by 600 PNG through radImageUpload; after the save the
            // attachments panel's modal is shown again.
            b.Upload("attachments$btnSave", new Dictionary<string, string> { { "attachments$chkActive", "on" } }, "radImageUpload", "front.png", MediaAndUsersTests.Png(800, 600));
            Assert.Contains("$('#ctl00_cphMain_products1_attachments_divPanelPrimary').closest('.modal').modal('show');", b.Html);
            // the second attachment starts from an asynchronous postback of the attachments panel.
            b.Async("upAttachments", "attachments$btnNewAttachment");
            Assert.Contains("ctl00_cphMain_products1_attachments_upAttachments", b.Panels);
            b.PostBack("attachments$ddAttachmentType", "", new Dictionary<string, string> { { "attachments$ddAttachmentType", "2" } });
            // type 2 is uploaded through radDocUpload as sizes.pdf.
            b.Upload("attachments$btnSave", new Dictionary<string, string> { { "attachments$chkActive", "on" } }, "radDocUpload", "sizes.pdf", new byte[] { 37, 80, 68, 70 });
            string image = (string)Db.Scalar("SELECT fileName FROM pal_Attachment WHERE moduleId=4 AND entityId=@0 AND typeId=1", saved.recId);
            string doc = (string)Db.Scalar("SELECT fileName FROM pal_Attachment WHERE moduleId=4 AND entityId=@0 AND typeId=2", saved.recId);
            // the image's thumbnail lands under upload/products/thumb and the document under
            // upload/documents.
            Assert.True(File.Exists(MediaAndUsersTests.WebPath("upload", "products", "thumb", image)));
            Assert.True(File.Exists(MediaAndUsersTests.WebPath("upload", "documents", doc)));

            b.PostBack(CanvasTests.RowLink(b, image, "lnkEdit"));
            // marking the image primary copies its file name onto the product.
            b.Click("attachments$btnSave", new Dictionary<string, string> { { "attachments$txtName", "Front view" }, { "attachments$chkActive", "on" }, { "attachments$chkPrimary", "on" } });
            Assert.Equal("Front view", Db.Scalar("SELECT display FROM pal_Attachment WHERE fileName=@0", image));
            Assert.Equal(image, Db.Scalar("SELECT fileName FROM pal_Product WHERE recId=@0", saved.recId));
            b.PostBack(CanvasTests.RowLink(b, doc, "lnkRemove"));
            Assert.Contains("the selected Attachment was deleted successfully.", b.Html);
            // removing the document deletes its file too.
            Assert.False(File.Exists(MediaAndUsersTests.WebPath("upload", "documents", doc)));

            b.Click("products1$btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "Ankle" + t, "lnkEdit"));
            b.Click("products1$btnSave", new Dictionary<string, string> { { "txtPrice", "99" } });
            Assert.Contains("your changes were updated successfully.", b.Html);
            Assert.Equal(99m, Convert.ToDecimal(Db.Scalar("SELECT price FROM pal_Product WHERE recId=@0", saved.recId)));
            b.Click("products1$btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "Ankle" + t, "lnkRemove"));
            Assert.Contains("the selected Product was deleted successfully.", b.Html);

            // a name is stored without its spaces, and a second product of the same name is refused
            b.PostBack("btnNewProduct");
            b.Click("products1$btnSave", new Dictionary<string, string> { { "txtName", "Ankle Pro " + t } });
            b.Click("products1$btnCancel");
            b.PostBack("btnNewProduct");
            // the same display name again is refused, and only one product row keeps it.
            b.Click("products1$btnSave", new Dictionary<string, string> { { "txtName", "Ankle Pro " + t } });
            Assert.Contains("A Product with this name already exists on the system", b.Html);
            Assert.Equal(1, Id("SELECT COUNT(*) FROM pal_Product WHERE display=@0", "Ankle Pro " + t));
        }

        [Fact]
        public void ProductsOfACategoryFilterByTypeBrandAndKeywordAndOneOpensWithItsImagesAndDocuments()
        {
            string t = Tag();
            int cat = Category("Supports " + t), ankle = Category("Ankle " + t, cat), wrist = Category("Wrist " + t, cat);
            int acme = xData.SaveTyped("recId", typeof(oProductBrand), new oProductBrand { brand = "Acme " + t, isActive = true });
            int zeta = xData.SaveTyped("recId", typeof(oProductBrand), new oProductBrand { brand = "Zeta " + t, isActive = true });
            oProduct brace = Product("Ankle brace " + t, cat, 1234.5m, ankle, acme, "Soft neoprene");
            Product("Wrist wrap " + t, cat, 80m, wrist, zeta);
            // an image of type 1 and a document of type 2 are saved straight onto the brace.
            xData.SaveTyped("recId", typeof(oAttachment), new oAttachment { moduleId = 4, entityId = brace.recId, typeId = 1, display = "Side", folderName = "products", fileName = "side" + t + ".png", isActive = true });
            xData.SaveTyped("recId", typeof(oAttachment), new oAttachment { moduleId = 4, entityId = brace.recId, typeId = 2, display = "Size chart", folderName = "documents", fileName = "chart" + t + ".pdf", isActive = true });

            Browser b = new Browser();
            b.Get("/products/Supports~" + t);
            Assert.Contains("Ankle brace " + t, b.Html);
            Assert.Contains("Wrist wrap " + t, b.Html);
            // ddCategories carries a type id here; the ankle type shows only the brace.
            b.Click("btnFilter", new Dictionary<string, string> { { "ddCategories", ankle.ToString() } });
            Assert.Contains("Ankle brace " + t, b.Html);
            Assert.DoesNotContain("Wrist wrap " + t, b.Html);
            // type cleared to 0 and the second brand leave only the wrap.
            b.Click("btnFilter", new Dictionary<string, string> { { "ddCategories", "0" }, { "ddBrands", zeta.ToString() } });
            Assert.DoesNotContain("Ankle brace " + t, b.Html);
            Assert.Contains("Wrist wrap " + t, b.Html);
            // empty text picks the first view link, the wrap's, as it is the only product listed.
            b.PostBack(LinkAfter(b, "", "lnkViewProduct"));
            Assert.Contains("lblProductDisplay\">Wrist wrap " + t, b.Html);
            // back runs asynchronously on the product panel, and the list returns still filtered
            // by brand.
            b.Async("upProduct", "lnkBack");
            Assert.DoesNotContain("|error|", b.Delta);
            Assert.Matches("upProducts\"[^>]*>.*Wrist wrap " + t, b.Html.Replace("\n", " "));
            Assert.DoesNotContain("Ankle brace " + t, b.Html);
            // with brand cleared the keyword matches the brace's description.
            b.Click("btnFilter", new Dictionary<string, string> { { "ddBrands", "0" }, { "txtKeyword", "neoprene" } });
            Assert.Contains("Ankle brace " + t, b.Html);
            Assert.DoesNotContain("Wrist wrap " + t, b.Html);

            // the product page address uses the stored name with ~ for spaces.
            b.Get("/product/Ankle~brace~" + t);
            // the price shows with an R prefix and grouping; brand, thumbnail and document link
            // come from the records saved above.
            Assert.Contains("R 1,234.50", b.Html);
            Assert.Contains("Acme " + t, b.Html);
            Assert.Contains("/upload/products/thumb/side" + t + ".png", b.Html);
            Assert.Contains("href=\"/upload/documents/chart" + t + ".pdf\"", b.Html);
        }

        [Fact]
        public void CartTakesItemsFromTheListAndTheProductChangesAndRemovesThemAndSendsTheQuoteRequest()
        {
            string t = Tag(), email = "q" + t + "@palette.example";
            int cat = Category("Tape " + t);
            Product("Tape roll " + t, cat, 10m);
            Product("Scissors " + t, cat, 2.5m);

            Browser b = new Browser();
            b.Get("/products/Tape~" + t);
            // the list's add link following the tape roll's text.
            b.PostBack(LinkAfter(b, "Tape roll " + t, "lnkAddtoCart"));
            Assert.Equal("1", CartCount(b));
            b.Get("/product/Scissors~" + t);
            b.PostBack("lnkAddItemToCart");
            Assert.Equal("2", CartCount(b));

            b.Get("/my-cart");
            // 10 + 2.50 = 12.50.
            Assert.Contains(">12.50<", b.Html);
            // quantity 3 goes to the tape roll: 3 × 10 + 2.50 = 32.50 and four items.
            b.Async("upCart", "btnUpdate", new Dictionary<string, string> { { "txbQty", "3" } });
            Assert.Contains(">32.50<", b.Html);
            Assert.Equal("4", CartCount(b));
            // removing the scissors leaves 3 × 10 = 30.00.
            b.PostBack(CanvasTests.RowLink(b, "Scissors " + t, "lnkRemove"));
            Assert.Contains(">30.00<", b.Html);
            Assert.DoesNotContain("Scissors " + t, b.Html);

            Dictionary<string, string> form = new Dictionary<string, string> { { "txbCartName", "Quinn" }, { "txbCartLastName", "Uote" + t }, { "txbCartTelephone", "021 555 0101" }, { "txbCartEmail", email }, { "chkTerms", "on" } };
            // ticking the terms is posted back before the same form is submitted.
            b.PostBack("chkTerms", "", form);
            b.Click("btnSubmit", form);
            Assert.Contains("your quote request was sent", b.Html);
            // sending empties the cart.
            Assert.Equal("0", CartCount(b));
            // one mail to the customer naming the product, one to the admin address naming the
            // customer.
            Assert.NotNull(Mail.To(email, "Tape roll " + t));
            Assert.NotNull(Mail.To("admin@palette.example", "Quinn Uote" + t));
            // the order saved for the user of that email is marked sent and totals 30.
            Assert.Equal(1, Id("SELECT o.orderSent FROM pal_Order o JOIN pal_User u ON u.recId=o.userId WHERE u.email=@0", email));
            Assert.Equal(30m, Convert.ToDecimal(Db.Scalar("SELECT o.orderTotal FROM pal_Order o JOIN pal_User u ON u.recId=o.userId WHERE u.email=@0", email)));
        }

        [Fact]
        public void SearchListsTheMatchingPagesAndProductsWithTheirCounts()
        {
            string t = Tag(), word = "zq" + t;
            int content = xData.SaveTyped("recId", typeof(oContent), new oContent { title = "Care " + t, contentHTML = "<p>Washing " + word + " gently</p>", isActive = true });
            int canvas = xData.SaveTyped("recId", typeof(oCanvas), new oCanvas { name = "care~" + t, display = "Care " + t, isActive = true });
            // the metadata row puts the content on the new canvas page that search links to.
            xData.SaveTyped("recId", typeof(oCanvasMetaData), new oCanvasMetaData { canvasId = canvas, moduleId = 1, entityId = content, isActive = true });
            int cat = Category("Pads " + t);
            Product("Gel pad " + t, cat, 5m, description: "Cool " + word);
            // an inactive product holding the same word.
            Product("Old pad " + t, cat, 5m, description: "Cool " + word, active: false);

            Browser b = new Browser();
            b.Get("/home");
            Assert.Contains("<a href=\"/search\">", b.Html);
            b.Get("/search");
            b.Click("btnSearch", new Dictionary<string, string> { { "txbSearch", word } });
            Assert.Contains("Search Results for: " + word, b.Html);
            Assert.Contains("href=\"/pages/care~" + t + "\"", b.Html);
            Assert.Contains("href=\"/product/Gel~pad~" + t + "\"", b.Html);
            Assert.DoesNotContain("Old pad " + t, b.Html);
            // one page and one product are counted; the inactive product is left out.
            Assert.Equal("1", Regex.Match(b.Html, "lblPageCount\">(\\d+)<").Groups[1].Value);
            Assert.Equal("1", Regex.Match(b.Html, "lblProductCount\">(\\d+)<").Groups[1].Value);
        }

        [Fact]
        public void ProductSearchTakesTheKeywordLiterallyAndNarrowsOnlyByTheCriteriaGiven()
        {
            string t = Tag();
            int cat = Category("Search " + t), other = Category("Other " + t);
            Product("Strap " + t, cat, 1m, typeId: 7, brandId: 3, description: "100% cotton");
            Product("Sling " + t, other, 1m, typeId: 7, brandId: 3, description: "cotton blend");
            // product names ending in the tag, sorted, so other tests' products are ignored.
            Func<ArrayList, string[]> names = list => list.Cast<oProduct>().Select(p => p.display).Where(d => d.EndsWith(t)).OrderBy(d => d).ToArray();

            // the tag matches both names; zero category, type and brand leave them unfiltered.
            Assert.Equal(new[] { "Sling " + t, "Strap " + t }, names(xData.SearchProducts(t, 0, 0, 0, "sequence")));
            // % is matched literally, so only the strap's 100% cotton matches.
            Assert.Equal(new[] { "Strap " + t }, names(xData.SearchProducts("%", 0, 0, 0, "")));
            // _ is literal too, though as a LIKE wildcard n_b would match the n b in cotton blend.
            Assert.Empty(names(xData.SearchProducts("n_b", 0, 0, 0, "")));
            // category, type and brand together narrow cotton to the sling.
            Assert.Equal(new[] { "Sling " + t }, names(xData.SearchProducts("cotton", other, 7, 3, "", false)));
            // type 8 matches neither product, both being type 7.
            Assert.Empty(names(xData.SearchProducts("", cat, 8, 0, "")));
        }

        [Fact]
        public void OrderLinesTotalTheirQuantityTimesPriceAndKeepALineWhoseProductIsGone()
        {
            string t = Tag();
            oProduct brace = Product("Brace " + t, 0, 1234.5m);
            int order = xData.SaveTyped("recId", typeof(oOrder), new oOrder { userId = 1 });
            xData.SaveTyped("recId", typeof(oOrderItems), new oOrderItems { orderId = order, productId = brace.recId, qty = 3, unitPrice = 1234.5m });
            // productId -1 points at no product.
            xData.SaveTyped("recId", typeof(oOrderItems), new oOrderItems { orderId = order, productId = -1, qty = 2, unitPrice = 0.25m });

            oProductOrder[] lines = xData.FetchProductOrderItems(order, false).Cast<oProductOrder>().ToArray();
            // the line without a product is kept, with an empty name.
            Assert.Equal(new[] { "Brace " + t, "" }, lines.Select(l => l.name));
            Assert.Equal(new[] { "1,234.50", "0.25" }, lines.Select(l => l.priceDisplay));
            // 3 × 1234.50 = 3,703.50 and 2 × 0.25 = 0.50.
            Assert.Equal(new[] { "3,703.50", "0.50" }, lines.Select(l => l.totalDisplay));
        }
    }
}
