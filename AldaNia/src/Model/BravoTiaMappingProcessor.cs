/*
 * Loads measurement mappings from a CSV file whose path comes from AppConfig, and answers lookups
 * by numeric id or by description. The constructor creates an empty list and registers the
 * code-page provider. ReadExcelFile must run before any FindMapping call can return results, and
 * each read replaces the list's contents. The list is public, so callers share it with the
 * lookups.
 */
using ExcelDataReader;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace AldaNia.Model
{
    public class BravoTiaMappingProcessor
    {
        public List<BravoTiaMapping> Mappings { get; set; }
        private readonly string _excelFile = AppConfig.ReadBravoTiaMappingFile();
        public BravoTiaMappingProcessor()
        {
            Mappings = new List<BravoTiaMapping>();
            // ExcelDataReader's CSV reader falls back to code page 1252, which .NET has only with this provider.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        public void ReadExcelFile()
        {
            // Clearing first makes a repeated read replace the list rather than append to it, so
            // ids do not pile up as duplicates.
            Mappings.Clear();
            using (var stream = File.Open(_excelFile, FileMode.Open, FileAccess.Read))
            {
                using (var reader = ExcelReaderFactory.CreateCsvReader(stream))
                {
                    int row = 0;
                    while (reader.Read())
                    {
                        // Row 0 is the header line and is skipped; every later row becomes one
                        // mapping.
                        if (row > 0)
                        {
                            //  MEAS_ID, MEAS_NAME, SCALE, UNIT, DESCRIPTION
                            int.TryParse(reader.GetValue(0).ToString(), out int measId);
                            string measName = reader.GetValue(1).ToString();
                            // A value that fails to parse leaves scale at 0, and likewise measId
                            // at 0 above, so a malformed row is still added.
                            double.TryParse(reader.GetValue(2).ToString(), out double scale);
                            string unit = reader.GetValue(3).ToString();
                            string description = reader.GetValue(4).ToString();
                            Mappings.Add(new BravoTiaMapping() { MeasId = measId, MeasName = measName, Scale = scale, Unit = unit, Description = description});
                        }
                        row++;
                    }
                }
            }
        }

        public BravoTiaMapping FindMapping(int measId)
        {
            // When several rows share an id, the first in file order wins; null means no row
            // matched.
            List<BravoTiaMapping> ms = Mappings.Where(m => m.MeasId == measId).ToList();
            if (ms.Count > 0)
            {
                return ms[0];
            }
            return null;
        }

        public List<BravoTiaMapping> FindMapping(string description)
        {
            // Both sides are lowercased, so "Gain" matches "GAIN". The description must be
            // non-null, and every match is returned, which may be an empty list.
            return Mappings.Where(m => m.Description.ToLower() == description.ToLower()).ToList();
        }
    }
}
