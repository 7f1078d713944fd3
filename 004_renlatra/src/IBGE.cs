/*
 * Converts a Brazilian state abbreviation (UF) to its two-digit IBGE numeric code by comparing it
 * against each abbreviation in turn. The input is upper-cased first, so "sp" and "SP" both give
 * 35, and any abbreviation not listed raises an exception that names the input.
 */
using System;

namespace renlatra
{
    /// <summary>
    /// Códigos e siglas de UF conforme tabela IBGE
    /// http://www.ibge.gov.br/home/geociencias/areaterritorial/area.shtm - Tabela 1
    /// </summary>
    internal class IBGE
    {
        /// <summary>
        /// Accepts only the 27 abbreviations below. A null argument fails at ToUpper with a
        /// NullReferenceException. Surrounding spaces are not trimmed, so " SP" is rejected.
        /// </summary>
        public static int CodigoUF(string uf)
        {
            string CUF = uf.ToUpper();
            if (CUF == "RO")
            {
                return 11;
            }

            if (CUF == "AC")
            {
                return 12;
            }

            if (CUF == "AM")
            {
                return 13;
            }

            if (CUF == "RR")
            {
                return 14;
            }

            if (CUF == "PA")
            {
                return 15;
            }

            if (CUF == "AP")
            {
                return 16;
            }

            if (CUF == "TO")
            {
                return 17;
            }

            if (CUF == "MA")
            {
                return 21;
            }

            if (CUF == "PI")
            {
                return 22;
            }

            if (CUF == "CE")
            {
                return 23;
            }

            if (CUF == "RN")
            {
                return 24;
            }

            if (CUF == "PB")
            {
                return 25;
            }

            if (CUF == "PE")
            {
                return 26;
            }

            if (CUF == "AL")
            {
                return 27;
            }

            if (CUF == "SE")
            {
                return 28;
            }

            if (CUF == "BA")
            {
                return 29;
            }

            if (CUF == "MG")
            {
                return 31;
            }

            if (CUF == "ES")
            {
                return 32;
            }

            if (CUF == "RJ")
            {
                return 33;
            }

            if (CUF == "SP")
            {
                return 35;
            }

            if (CUF == "PR")
            {
                return 41;
            }

            if (CUF == "SC")
            {
                return 42;
            }

            if (CUF == "RS")
            {
                return 43;
            }

            if (CUF == "MS")
            {
                return 50;
            }

            if (CUF == "MT")
            {
                return 51;
            }

            if (CUF == "GO")
            {
                return 52;
            }

            if (CUF == "DF")
            {
                return 53;
            }            

            // The message quotes the original text as passed in, not the upper-cased copy.
            throw new Exception("UF " + uf + " inválida.");
        } 
    }
}
