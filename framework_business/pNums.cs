/*
 * Numbers the site's lookups as enums whose values match the lookup tables' ids, so a stored id
 * can be cast to a name and back. Aliases share one value, so converting a value to its name
 * yields only one of them, and a switch can name only one alias per value.
 */
namespace framework_business
{
    /// <summary>
    /// the numbers of the site's lookups; the seed rows of the lookup tables carry the same ids.
    /// Names that differ only in spelling between parts of the site are aliases of one value.
    /// </summary>
    public class pNums
    {
        public enum UserType
        {
            /// <summary>
            /// Customer and CUSTOMER are aliases of Patient (1); System and systemuser share 12.
            /// </summary>
            ANONYMOUS = 0, Patient = 1, Customer = 1, CUSTOMER = 1, Practitioner = 2, Practice_Collaborator = 3, Practice_Manager = 4,
            FinanceStaff = 5, Normal = 6, Manager = 7, Technical = 8, SUPPORT_STAFF = 9, Administrator = 10, SystemAdmin = 11, System = 12, systemuser = 12
        }

        public enum Module
        {
            Content = 1, CONTENT = 1, Surface = 2, Surfaces = 2, Tasks = 3, Task = 3, Product = 4, products = 4, PRODUCTS = 4, Note = 5, note = 5,
            Contact = 6, Debtors = 7, AdminSpaces = 8, TaskHistory = 9, account = 10, Claim = 11
        }

        /// <summary>
        /// The surface handler switches on these ids to choose each field's control; 1 and 2 are
        /// the heading and the group that other fields nest under.
        /// </summary>
        public enum FieldType
        {
            tab = 1, Heading = 1, group = 2, SubHeading = 2, text = 3, FreeTextSingle = 3, number = 4, FreeTextInteger = 4,
            decimal_number = 5, FreeTextDecimal = 5, picklist = 6, LookupList = 6, date = 7, LookupDate = 7, boolean = 8, Checkbox = 8,
            radioButtonList = 9, FlagField = 9, button = 10, surfaceApp = 11, CauseForm = 11, fileUploader = 12, surfaceAppField = 13,
            lookupField = 14, LookupError = 14, HiddenField = 15, StaticText = 16, RadEditor = 17, content = 18, ContentType = 18,
            placeholder = 19, caption = 20, note = 21, TextMultiLine = 21, debtors = 22, mediswitch_msv = 23, composite = 24
        }

        /// <summary>
        /// File is an alias of Document (2), not a separate value.
        /// </summary>
        public enum AttachmentType { Image = 1, PICTURE = 1, Document = 2, DOCUMENT = 2, File = 2, pdf = 3 }

        public enum BannerType { Slider = 1 }

        public enum PictureType { Home = 1, Gallery = 2 }

        public enum NoteType { Editable = 1, system = 2, SurfaceItem = 3, SurfaceItemEdited = 4, Task = 5, Account = 6, accountclaim = 7 }

        public enum TemplateType { Email = 1, EMAIL = 1, Contact = 2, DefaultContact = 2, AdminDefined = 3, Task = 4, Billing = 5, invoice = 5 }

        public enum SurfaceGridEditType { ToForm = 1, ToRow = 2, ToGrid = 3 }

        public enum TaskCategory { Query = 1, Feature = 2 }

        public enum TaskType { QueryGeneral = 1, FeatureDevelopment = 2 }

        public enum TaskPriority { Urgent = 1, High = 2, Normal = 3, Low = 4 }

        /// <summary>
        /// Unlike the other enums, names that differ only in spelling here carry distinct values,
        /// e.g. InProgress is 4 but IN_PROGRESS is 5, Closed 13 and CLOSED 14, so they are
        /// different statuses.
        /// </summary>
        public enum TaskStatus
        {
            Open = 1, NEW = 2, ASSIGNED = 3, InProgress = 4, IN_PROGRESS = 5, OnHold = 6, BLOCKED = 7, InTesting = 8, Review = 9,
            Resolved = 10, RESOLVED = 11, RE_OPENED = 12, Closed = 13, CLOSED = 14
        }
    }
}
