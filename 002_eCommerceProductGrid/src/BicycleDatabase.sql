-- BicycleDatabase: the catalogue's tables, stored procedures and rows.
CREATE TABLE BicycleProduct (
    ProductID int NOT NULL PRIMARY KEY,
    BrandName varchar(50) NOT NULL,
    ModelName varchar(50) NOT NULL,
    Color varchar(30) NOT NULL,
    LinkTitle varchar(100) NOT NULL,
    Summary varchar(500) NOT NULL,
    ProductGridLinkPage varchar(64) NOT NULL,
    MSRP money NOT NULL,
    ListPrice money NOT NULL,
    Weight decimal(6, 2) NOT NULL,
    GridPageImage image NULL,
    GridPageImageName varchar(25) NULL,
    ProductPageImage image NULL,
    ProductPageImageName varchar(25) NULL,
    ImageContentType varchar(15) NULL
)
GO
CREATE TABLE ProductComparisonParameter (
    ParameterKey int NOT NULL,
    ProductID int NOT NULL
)
GO
CREATE TABLE ComparisonParameterKey (
    ParameterKey int NOT NULL PRIMARY KEY
)
GO
CREATE VIEW BicycleProductGrid AS
SELECT ProductID, BrandName, ModelName, Color, LinkTitle, Summary, ProductGridLinkPage, MSRP, ListPrice, Weight,
       COALESCE(GridPageImageName, '') AS GridPageImageName,
       COALESCE(ProductPageImageName, '') AS ProductPageImageName,
       MSRP - ListPrice AS Savings,
       CAST((MSRP - ListPrice) * 100 / MSRP AS int) AS PercentSaved
FROM BicycleProduct
GO
CREATE PROCEDURE CountBicycleProducts
AS
SELECT COUNT(*) FROM BicycleProduct;
GO
CREATE PROCEDURE GetAllProductsPaged
    @Start int,
    @Count int,
    @SortExpression varchar(64)
AS
SELECT * FROM (SELECT *, ROW_NUMBER() OVER (ORDER BY
        CASE @SortExpression WHEN 'LinkTitle' THEN LinkTitle WHEN 'BrandName' THEN BrandName WHEN 'ModelName' THEN ModelName WHEN 'Color' THEN Color END,
        CASE @SortExpression WHEN 'LinkTitle DESC' THEN LinkTitle WHEN 'BrandName DESC' THEN BrandName WHEN 'ModelName DESC' THEN ModelName WHEN 'Color DESC' THEN Color END DESC,
        CASE @SortExpression WHEN 'Weight' THEN Weight WHEN 'ListPrice' THEN ListPrice WHEN 'MSRP' THEN MSRP WHEN 'Savings' THEN Savings WHEN 'PercentSaved' THEN PercentSaved END,
        CASE @SortExpression WHEN 'Weight DESC' THEN Weight WHEN 'ListPrice DESC' THEN ListPrice WHEN 'MSRP DESC' THEN MSRP WHEN 'Savings DESC' THEN Savings WHEN 'PercentSaved DESC' THEN PercentSaved END DESC,
        ProductID) AS RowNumber FROM BicycleProductGrid) AS Numbered
WHERE RowNumber > @Start AND RowNumber <= @Start + @Count
ORDER BY RowNumber;
GO
CREATE PROCEDURE GetProductDetailsByProductID
    @ProductID int
AS
SELECT * FROM BicycleProduct WHERE ProductID = @ProductID;
GO
CREATE PROCEDURE ParameterGetKey
    @ParameterKey int OUTPUT
AS
SET @ParameterKey = (SELECT COALESCE(MAX(ParameterKey), 0) + 1 FROM ComparisonParameterKey);
INSERT INTO ComparisonParameterKey (ParameterKey) VALUES (@ParameterKey);
GO
CREATE PROCEDURE AddProductComparisonParameter
    @ParameterKey int,
    @ProductID int
AS
INSERT INTO ProductComparisonParameter (ParameterKey, ProductID) VALUES (@ParameterKey, @ProductID);
GO
CREATE PROCEDURE GetProductComparisonData
    @Start int,
    @Count int,
    @ParameterKey int
AS
SELECT * FROM (SELECT g.*, ROW_NUMBER() OVER (ORDER BY g.ProductID) AS RowNumber
               FROM BicycleProductGrid AS g JOIN ProductComparisonParameter AS p ON p.ProductID = g.ProductID
               WHERE p.ParameterKey = @ParameterKey) AS Numbered
WHERE RowNumber > @Start AND RowNumber <= @Start + @Count
ORDER BY ProductID;
GO
CREATE PROCEDURE GetDetailsPageFromProductID
    @ProductID int,
    @PageName varchar(64) OUTPUT
AS
SET @PageName = (SELECT ProductGridLinkPage FROM BicycleProduct WHERE ProductID = @ProductID);
GO
INSERT INTO BicycleProduct (ProductID, BrandName, ModelName, Color, LinkTitle, Summary, ProductGridLinkPage, MSRP, ListPrice, Weight, GridPageImageName, ProductPageImageName, ImageContentType) VALUES
(1, 'Trek', 'FX 2', 'Matte Black', 'Trek FX 2 Hybrid Bike', 'A light aluminium hybrid with flat bars and wide gearing, made for daily commutes and weekend rides on paved paths.', 'BicycleProduct.aspx', 899.99, 749.99, 26.50, 'bike01small.jpg', 'bike01.jpg', 'image/jpeg'),
(2, 'Specialized', 'Rockhopper', 'Gloss Red', 'Specialized Rockhopper Mountain Bike', 'A hardtail mountain bike with a coil suspension fork and hydraulic disc brakes that stops well on wet trails.', 'BicycleProduct.aspx', 1100.00, 950.00, 29.10, 'bike02small.jpg', 'bike02.jpg', 'image/jpeg'),
(3, 'Giant', 'Defy', 'Blue', 'Giant Defy Endurance Road Bike', 'An endurance road bike with a relaxed position and compliant seat post that keeps long days in the saddle comfortable.', 'BicycleProduct.aspx', 1450.00, 1299.00, 20.30, 'bike03small.jpg', 'bike03.jpg', 'image/jpeg'),
(4, 'Cannondale', 'Quick 4', 'Silver', 'Cannondale Quick 4 Fitness Bike', 'A quick fitness bike with a stiff frame, fast rolling tyres and mounts for racks and fenders for year round riding.', 'BicycleProduct.aspx', 825.00, 699.00, 24.80, 'bike04small.jpg', 'bike04.jpg', 'image/jpeg'),
(5, 'Schwinn', 'Wayfarer', 'Cream', 'Schwinn Wayfarer Cruiser', 'A classic steel cruiser with swept back bars.', 'BicycleProduct.aspx', 399.00, 349.00, 38.00, 'bike05small.jpg', 'bike05.jpg', 'image/jpeg'),
(6, 'Santa Cruz', 'Hightower', 'Green', 'Santa Cruz Hightower Trail Bike', 'A full suspension trail bike with a carbon frame and long travel that climbs steadily and descends with confidence.', 'BicycleProduct.aspx', 5299.00, 4799.00, 30.20, 'bike06small.jpg', 'bike06.jpg', 'image/jpeg'),
(7, 'Raleigh', 'Cadent 2', 'Charcoal', 'Raleigh Cadent 2 Urban Bike', 'An urban bike with a lightweight frame and a wide range of gears that handles the hills between home and the office.', 'BicycleProduct.aspx', 649.00, 579.00, 25.40, 'bike07small.jpg', 'bike07.jpg', 'image/jpeg'),
(8, 'Bianchi', 'Via Nirone 7', 'Celeste', 'Bianchi Via Nirone 7 Road Bike', 'An Italian aluminium road bike with a carbon fork and a geometry that suits both club runs and first races alike.', 'BicycleProduct.aspx', 1199.00, 1049.00, 19.80, 'bike08small.jpg', 'bike08.jpg', 'image/jpeg'),
(9, 'Kona', 'Rove', 'Orange', 'Kona Rove Gravel Bike', 'A steel gravel bike with clearance for wide tyres and disc brakes that goes from tarmac to fire roads without a pause.', 'BicycleProduct.aspx', 1299.00, 1099.00, 25.10, 'bike09small.jpg', 'bike09.jpg', 'image/jpeg'),
(10, 'Diamondback', 'Overdrive', 'Yellow', 'Diamondback Overdrive Mountain Bike', 'A budget mountain bike with big wheels and a lockout fork that rolls over roots and rocks more easily than most.', 'BicycleProduct.aspx', 749.00, 599.00, 31.00, 'bike10small.jpg', 'bike10.jpg', 'image/jpeg'),
(11, 'Electra', 'Townie 7D', 'Mint', 'Electra Townie 7D Comfort Bike', 'A comfort bike with a forward pedal design that lets riders put both feet flat on the ground at every single stop.', 'BicycleProduct.aspx', 579.99, 499.99, 33.70, 'bike11small.jpg', 'bike11.jpg', 'image/jpeg'),
(12, 'Brompton', 'C Line', 'Racing Green', 'Brompton C Line Folding Bike', 'A folding bike that packs down in seconds to fit under a desk or into a car boot, with six gears for city streets.', 'BicycleProduct.aspx', 1795.00, 1650.00, 26.00, 'bike12small.jpg', 'bike12.jpg', 'image/jpeg');
GO
