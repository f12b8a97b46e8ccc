using System;
using System.Windows.Forms;
using Simplicity2;
using Xunit;

public class MainWindowTests
{
    [Fact]
    public void StartsWithRootNodeAndMarkerAlarm()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            Assert.Equal("Simplicity Connections", Ui.Root(form).Text);
            Alarm marker = (Alarm)Form1.alarmList[Form1.alarmList.Count - 1];
            Assert.Equal("[Software Started]", marker.connectionName);
            Ui.Stop(form);
        });
    }
}
