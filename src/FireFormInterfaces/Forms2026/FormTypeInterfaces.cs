/*
 * Declares 23 empty interfaces, one for each IRS form type of the 2026 set, such as 1099-NEC, W-2
 * and 940. They have no members, so a class takes on a form type only by implementing one. Form
 * 1096 is not among them: its interface, I_1096, is declared on its own and lists the form's
 * stored fields.
 */
namespace FireFormInterfaces.Forms2026
{
    // Form type markers. Form1096.Validate tests a form with "is" to pick the rules of its type.
    public interface I_1042_S
    {
    }

    public interface I_1094_C
    {
    }

    public interface I_1095_B
    {
    }

    public interface I_1095_C
    {
    }

    public interface I_1098
    {
    }

    public interface I_1098_T
    {
    }

    public interface I_1099_B
    {
    }

    public interface I_1099_C
    {
    }

    public interface I_1099_DIV
    {
    }

    public interface I_1099_G
    {
    }

    public interface I_1099_INT
    {
    }

    public interface I_1099_K
    {
    }

    public interface I_1099_MISC
    {
    }

    public interface I_1099_NEC
    {
    }

    public interface I_1099_R
    {
    }

    public interface I_1099_S
    {
    }

    public interface I_5498
    {
    }

    public interface I_5498_QA
    {
    }

    public interface I_5498_SA
    {
    }

    public interface I_940
    {
    }

    public interface I_941
    {
    }

    public interface IW_2
    {
    }

    public interface IW_2C
    {
    }
}
