using WelviNix.ChartPrinter.ViewModels;
using Xunit;

namespace JalraRen.Tests
{
    // ChartManager and ChartUserControl hold WPF types and cannot run here; only the print
    // designer's text options (used by WindowPage's Add text) are plain code.
    public class WelviNixTests
    {
        [Fact]
        public void ChartPrinterViewModel_HeadersAndNormalAreOneChoice()
        {
            var vm = new ChartPrinter_ViewModel();
            vm.IsHeader1 = true;
            vm.IsHeader2 = true;
            Assert.False(vm.IsHeader1);
            Assert.True(vm.IsHeader2);

            vm.IsNormal = true;
            Assert.False(vm.IsHeader1);
            Assert.False(vm.IsHeader2);
        }

        [Fact]
        public void ChartPrinterViewModel_HeaderClearsNormal()
        {
            var vm = new ChartPrinter_ViewModel();
            vm.IsNormal = true;
            vm.IsHeader1 = true;
            Assert.False(vm.IsNormal);

            vm.IsNormal = true;
            vm.IsHeader2 = true;
            Assert.False(vm.IsNormal);
        }
    }
}
