public partial class Admin_Users
{
    protected global::controls_admin_users users1;
}
