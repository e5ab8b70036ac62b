/*
 * Declares a contract whose one method returns a PaymentStatement.
 */
namespace VALNEVIK.Huxley.ClientApplicationServices.Payments.ImportAssist
{
    public interface IMycFormatReader
    {
        PaymentStatement PaymentStatement();
    }
}
