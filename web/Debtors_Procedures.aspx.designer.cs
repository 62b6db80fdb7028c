public partial class Debtors_Procedures
{
    protected global::controls_debtors_procedures procedures1;
}
