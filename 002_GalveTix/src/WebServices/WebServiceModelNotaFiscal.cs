/*
 * Adds an invoice number and an issue-date string to the web-service model and refreshes derived
 * data once both are usable. Setting either property stores the value and then runs
 * CheckInputData, and UpdateData runs only when that check passes, so the two may be assigned in
 * either order.
 */
using System;

namespace GalveTix.WebServices
{
    public abstract class WebServiceModelNotaFiscal : WebServiceModel
    {
        private long _notaFiscal;
        private string _emissao;

        public long NotaFiscal
        {
            get
            {
                return _notaFiscal;
            }
            set
            {
                this._notaFiscal = value;
                if (this.CheckInputData())
                {
                    this.UpdateData();
                }
            }
        }
        public string Emissao
        {
            get
            {
                return _emissao;
            }
            set
            {
                this._emissao = value;
                if (this.CheckInputData())
                {
                    this.UpdateData();
                }
            }
        }

        protected virtual bool CheckInputData()
        {
            DateTime dtEmissao;
            // Passes only when NotaFiscal is above zero and Emissao parses as a date; for example,
            // NotaFiscal 0 or an unparseable date string both give false.
            bool inputCheck = DateTime.TryParse(this.Emissao, out dtEmissao);
            if (this.NotaFiscal > 0)
            {
                return inputCheck;
            }
            return false;
        }

        protected virtual void UpdateData()
        {
        }
    }
}
