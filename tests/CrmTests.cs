/*
 * Each test starts a CrmServer on a free loopback port and points CRM_URL at it. It then calls
 * WebUtils and compares the forms the server recorded, so both what is sent and what is returned
 * are checked.
 */
using System;
using System.Linq;
using System.Threading;
using FGLOBAL;
using Host;
using Xunit;

// The CRM contact posts, against the CRM stand-in that each test starts; CRM_URL points the
// posts at it.
public class CrmTests
{
    [Fact]
    public void ContactIsAddedOnlyWhenTheCrmAnswersOk()
    {
        using (CrmServer crm = new CrmServer(0))
        {
            Environment.SetEnvironmentVariable("CRM_URL", crm.Url);
            // The server answers OK only when the email holds an "@", so an empty email is
            // expected to return 0 even though its form is still posted and recorded.
            Assert.Equal(1, WebUtils.AddContactToCRM("ann@example.com", "Ann", "Lee"));
            Assert.Equal(0, WebUtils.AddContactToCRM("", "Ann", "Lee"));
            Assert.Equal(new[] { "ann@example.com:Ann:Lee:order", ":Ann:Lee:order" }, crm.Received.Select(f => f["email"] + ":" + f["firstname"] + ":" + f["lastname"] + ":" + f["action"]));
        }
        // FreePort stops its probe listener before returning, so nothing listens on this port and
        // the post is expected to fail with 0.
        Environment.SetEnvironmentVariable("CRM_URL", "http://127.0.0.1:" + CrmServer.FreePort());
        Assert.Equal(0, WebUtils.AddContactToCRM("ann@example.com", "Ann", "Lee"));
    }

    [Fact]
    public void OrdersAndRegistrationsArePostedInTheBackground()
    {
        using (CrmServer crm = new CrmServer(0))
        {
            Environment.SetEnvironmentVariable("CRM_URL", crm.Url);
            new WebUtils.OntraportCRM(1, "bob@example.com", "Bob", "Ray", "Acme", "NZ", "555", "1 Road", "", "Town", "", "1010").Go();
            new WebUtils.OntraportCRM(2, "cy@example.com", "Cy", "Ray", "Acme", "NZ", "555", "1 Road", "", "Town", "", "1010").Go();
            // Go posts off this thread, so this polls up to 100 times 50 ms until both forms
            // arrive; the result is sorted because arrival order is not fixed.
            for (int i = 0; i < 100 && crm.Received.Length < 2; i++)
                Thread.Sleep(50);
            Assert.Equal(new[] { "bob@example.com:order:Acme:1010", "cy@example.com:cad-register:Acme:1010" },
                crm.Received.Select(f => f["email"] + ":" + f["action"] + ":" + f["company"] + ":" + f["zip"]).OrderBy(s => s));
        }
    }
}
