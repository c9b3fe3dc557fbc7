/*
 * Shows a Maj form on an STA thread, calls MajPourcentage(42), and checks that the form's single
 * ProgressBar now holds 42 before closing and disposing it.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace SolvaTra.Tests
{
    [Apartment(ApartmentState.STA)]
    public class MajTests
    {
        [Test]
        public void MajPourcentageMetLaBarreAuPourcentage()
        {
            using (Maj maj = new Maj())
            {
                maj.Show();
                maj.MajPourcentage(42);
                Assert.AreEqual(42, maj.Controls.OfType<ProgressBar>().Single().Value);
                maj.Close();
            }
        }
    }
}
