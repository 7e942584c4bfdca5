/*
 * A bindable SKU record that adds an operator, mobile flag, operator code and lock state to the
 * base and current SKUs from Skus. Each setter goes through SetProperty, so bound views are
 * notified of changes. The constructors set State from the SKU once, and later changes to Sku do
 * not recompute it.
 */
namespace DistributorWave.Model
{
    public class SkuOperator : Skus
    {
        private string _sku;
        public string Sku
        {
            get => _sku;
            set => SetProperty(ref _sku, value);
        }

        private string _operator;
        public string Operator
        {
            get => _operator;
            set => SetProperty(ref _operator, value);
        }

        private string _mobileFlag;
        public string MobileFlag
        {
            get => _mobileFlag;
            set => SetProperty(ref _mobileFlag, value);
        }

        private string _operatorCode;
        public string OperatorCode
        {
            get => _operatorCode;
            set => SetProperty(ref _operatorCode, value);
        }

        private string _state;
        public string State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public SkuOperator()
        {
        }

        /// <summary>
        /// With this overload, BaseSku and CurrentSku stay null.
        /// </summary>
        public SkuOperator(string sku, string op, string mobileFlag, string operatorCode) 
        {
            Sku = sku;
            Operator = op;
            MobileFlag = mobileFlag;
            OperatorCode = operatorCode;
            State = GetState(Sku);
        }

        public SkuOperator(string baseSku, string currentSku, string sku, string op, string mobileFlag, string operatorCode)
        {
            BaseSku = baseSku;
            CurrentSku = currentSku;
            Sku = sku;
            Operator = op;
            MobileFlag = mobileFlag;
            OperatorCode = operatorCode;
            State = GetState(Sku);
        }

        /// <summary>
        /// Defaults to Locked. A SKU starting with 592 is Unlocked when its twelfth character
        /// (index 11) is not '0'. Any other SKU is Unlocked when its eighteenth character (index
        /// 17) is L, T, F or M. A null SKU, or one too short for the index it needs, throws.
        /// </summary>
        public static string GetState(string sku)
        {
            string state = "Locked";
            if (sku.Substring(0, 3) == "592")
            {
                if (sku.Substring(11, 1) != "0")
                    state = "Unlocked";
            }
            else
            {
                string lte = sku.Substring(17, 1);
                if (lte == "L" || lte == "T" || lte == "F" || lte == "M")
                    state = "Unlocked";
            }
            return state;
        }
    }
}
